// Stands in for the native renderer (Ogre): the GPU program registry, with the programs that the
// .program scripts declare, and the program syntaxes that the stand-in's OpenGL-like render
// system reports.
using System;
using System.Collections.Generic;
using System.IO;
using Engine.FileSystem;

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
		static bool scriptsParsed;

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

		/// <summary>The program of that name; the programs of the .program scripts are created on the first lookup.</summary>
		public static GpuProgram* getByName( string name )
		{
			if( !scriptsParsed )
			{
				scriptsParsed = true;
				foreach( string file in VirtualDirectory.GetFiles( "", "*.program", SearchOption.AllDirectories ) )
					foreach( string program in Engine.Renderer.GpuProgramManager.Instance.ReadProgramNamesFromFile( file ) )
						if( !programs.ContainsKey( program ) )
							create( program );
			}
			IntPtr p;
			return programs.TryGetValue( name, out p ) ? (GpuProgram*)p : null;
		}

		public static void Clear()
		{
			foreach( IntPtr program in programs.Values )
				NativeHeap.Delete( (void*)program );
			programs.Clear();
			scriptsParsed = false;
		}
	}
}
