using System;

namespace Engine.Renderer
{
	public partial class GpuProgramManager
	{
		/// <summary>Whether the render system takes programs of the syntax, e.g. "arbfp1".</summary>
		public bool IsSyntaxSupported( string syntaxCode )
		{
			if( supportedSyntaxes == null )
				supportedSyntaxes = Ogre.GpuProgramManager.getSupportedSyntax();
			return Array.IndexOf( supportedSyntaxes, syntaxCode ) != -1;
		}

		/// <summary>The wrapper of a native program, made on first request; null if none has the name.</summary>
		public unsafe GpuProgram GetByName( string name )
		{
			GpuProgram program;
			if( !gpuPrograms.TryGetValue( name, out program ) )
			{
				Ogre.GpuProgram* p = Ogre.GpuProgramManager.getByName( name );
				if( p == null )
					return null;
				program = new GpuProgram( p );
				gpuPrograms.Add( name, program );
			}
			return program;
		}

		void ShutdownInternal()
		{
			gpuPrograms.Clear();
			supportedSyntaxes = null;
		}
	}
}
