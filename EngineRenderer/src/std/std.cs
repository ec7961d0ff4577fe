/*
 * Declares eight fieldless structs, NativeRefA through NativeRefH, each marked with the
 * Microsoft.VisualC NativeCppClass attribute and each exposing a static Copy that hands a
 * destination and a source pointer to its own Module1 method. The structs share no state, and each
 * Copy call stands alone.
 */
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
		public unsafe static void Copy(NativeRefA* destination, NativeRefA* source)
		{
			// The pointers go through unchanged, destination first and then source, with no null
			// check here, so callers must supply pointers that are valid for the call.
			Module1.CopyNativeRefA(destination, source);
		}
	}

	[MiscellaneousBits(64)]
	[NativeCppClass]
	[DebugInfoInPDB]
	internal struct NativeRefB
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefB* destination, NativeRefB* source)
		{
			Module1.CopyNativeRefB(destination, source);
		}
	}

	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	internal struct NativeRefC
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefC* destination, NativeRefC* source)
		{
			// Like the other structs, this Copy adds no logic of its own beyond picking its
			// Module1 target.
			Module1.CopyNativeRefC(destination, source);
		}
	}

	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	[NativeCppClass]
	internal struct NativeRefD
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefD* destination, NativeRefD* source)
		{
			Module1.CopyNativeRefD(destination, source);
		}
	}

	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	internal struct NativeRefE
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefE* destination, NativeRefE* source)
		{
			Module1.CopyNativeRefE(destination, source);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefF
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefF* destination, NativeRefF* source)
		{
			Module1.CopyNativeRefF(destination, source);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefG
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefG* destination, NativeRefG* source)
		{
			Module1.CopyNativeRefG(destination, source);
		}
	}

	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeRefH
	{
		[SpecialName]
		public unsafe static void Copy(NativeRefH* destination, NativeRefH* source)
		{
			// NativeRefH follows the same pattern and differs only in its type and its Module1
			// target.
			Module1.CopyNativeRefH(destination, source);
		}
	}
}
