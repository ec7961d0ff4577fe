/*
 * Public part of the GPU program singleton. It checks syntax support, generates names not yet
 * taken in the registry, and lists program names declared in a script file. It relies on GetByName
 * for name lookups and on IsSyntaxSupported for syntax checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a manager for GPU programs.
	/// </summary>
	public partial class GpuProgramManager
	{
		internal static GpuProgramManager instance;
		internal readonly Dictionary<string, GpuProgram> gpuPrograms = new Dictionary<string, GpuProgram>();

		internal string[] supportedSyntaxes;
		internal bool iteratedAllOgrePrograms;

		/// <summary>
		/// Gets the singleton instance of the manager.
		/// </summary>
		public static GpuProgramManager Instance
		{
			get { return instance; }
		}

		public bool IsOneOfSyntaxesSupported( string syntaxCodes )
		{
			// Codes are space-separated, and the method returns true at the first one
			// IsSyntaxSupported accepts, so "a b" is true if only b is supported.
			string[] syntaxes = syntaxCodes.Split( ' ' );
			for( int n = 0; n < syntaxes.Length; n++ )
			{
				string syntax = syntaxes[ n ];
				if( IsSyntaxSupported( syntax ) )
					return true;
			}
			return false;
		}

		public string GetUniqueName( string prefix )
		{
			// Counts up from 0 and returns the first free name: with "P0" and "P1" taken, prefix
			// "P" gives "P2".
			string newName = prefix + 0.ToString();

			if( GetByName( newName ) != null )
			{
				int index = 0;
				do
				{
					index++;
					newName = prefix + index.ToString();
				}
				while( GetByName( newName ) != null );
			}

			return newName;
		}

		public string[] ReadProgramNamesFromFile( string fileName )
		{
			if( !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "The file not exists \"{0}\".", fileName );
				return new string[ 0 ];
			}

			List<string> programs = new List<string>();

			try
			{
				System.IO.Stream stream = VirtualFile.Open( fileName );

				StreamReader reader = new StreamReader( stream );
				while( !reader.EndOfStream )
				{
					string line = reader.ReadLine();
					// Only lines with at least two space- or tab-separated tokens count, so
					// "vertex_program Foo cg" adds Foo and other lines are skipped.
					string[] parts = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
					if( parts.Length >= 2 )
					{
						if( parts[ 0 ] == "vertex_program" || parts[ 0 ] == "fragment_program" )
							programs.Add( parts[ 1 ] );
					}
				}
				reader.Dispose();
				stream.Close();
			}
			catch( Exception )
			{
				// A read failure drops any names found so far and returns an empty array, the same
				// result as a missing file.
				Log.Warning( "Invalid file \"{0}\".", fileName );
				return new string[ 0 ];
			}

			return programs.ToArray();
		}
	}
}
