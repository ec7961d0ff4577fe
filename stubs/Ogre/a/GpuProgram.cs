// Stands in for the native renderer (Ogre): the GPU program registry and the program syntaxes that
// the stand-in's OpenGL-like render system reports.
using System;
using System.Collections.Generic;

namespace Ogre
{
	internal unsafe partial struct GpuProgram
	{
		public sbyte* name;
	}

	internal static unsafe class GpuProgramManager
	{
		static readonly Dictionary<string, IntPtr> programs = new Dictionary<string, IntPtr>();
		static readonly string[] syntaxes = { "arbvp1", "arbfp1", "glsl" };

		public static string[] getSupportedSyntax()
		{
			return (string[])syntaxes.Clone();
		}

		public static GpuProgram* create( string name )
		{
			GpuProgram* p = NativeHeap.New<GpuProgram>();
			p->name = NativeHeap.CString( name );
			programs[ name ] = (IntPtr)p;
			return p;
		}

		public static GpuProgram* getByName( string name )
		{
			IntPtr p;
			return programs.TryGetValue( name, out p ) ? (GpuProgram*)p : null;
		}
	}
}
