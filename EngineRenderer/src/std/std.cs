using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
	[NativeCppClass]
	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	internal struct NativeRefA
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefA* c, NativeRefA* d)
		{
			Module1.CopyNativeRefA(c, d);
		}
	}

	[MiscellaneousBits(64)]
	[NativeCppClass]
	[DebugInfoInPDB]
	internal struct NativeRefB
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefB* c, NativeRefB* d)
		{
			Module1.CopyNativeRefB(c, d);
		}
	}

	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	internal struct NativeRefC
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefC* c, NativeRefC* d)
		{
			Module1.CopyNativeRefC(c, d);
		}
	}

	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	[NativeCppClass]
	internal struct NativeRefD
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefD* c, NativeRefD* d)
		{
			Module1.CopyNativeRefD(c, d);
		}
	}

	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	internal struct NativeRefE
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefE* c, NativeRefE* d)
		{
			Module1.CopyNativeRefE(c, d);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefF
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefF* c, NativeRefF* d)
		{
			Module1.CopyNativeRefF(c, d);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefG
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefG* c, NativeRefG* d)
		{
			Module1.CopyNativeRefG(c, d);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefH
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefH* c, NativeRefH* d)
		{
			Module1.CopyNativeRefH(c, d);
		}
	}
}
