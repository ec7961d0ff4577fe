/*
 * Holds the singleton material manager. It keeps a name-to-material dictionary, forwards default
 * anisotropy to the native manager, and scans material script files for declared names. Shutdown
 * runs the instance's internal shutdown and then clears the static reference, so Instance returns
 * null afterwards.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.IO;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the material manager class.
	/// </summary>
	public partial class MaterialManager
	{
		//singleton
		internal static MaterialManager instance;
		public static MaterialManager Instance { get { return instance; } }

		internal bool iteratedAllOgreMaterial;

		internal readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

		internal MaterialManager() { }

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		/// <summary>
		/// Tries prefix plus 0, 1, 2 and so on until GetByName finds no material; for example, if
		/// "mat0" and "mat1" exist, it returns "mat2".
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			int n = 0;
			while( true )
			{
				string result = prefix + n.ToString();
				if( GetByName( result ) == null )
					return result;
				n++;
			}
		}

		/// <summary>
		/// A name counts as existing only when GetByName returns a non-null material.
		/// </summary>
		public bool Exists( string name )
		{
			return GetByName( name ) != null;
		}

		public int DefaultAnisotropy
		{
			get { unsafe { return (int)unmanaged_GetDefaultAnisotropy( GetUnmanagedInstance() ); } }
			set { unsafe { unmanaged_SetDefaultAnisotropy( GetUnmanagedInstance(), (uint)value ); } }
		}

		/// <summary>
		/// Returns an empty array, with a warning, when the file is missing or any exception occurs
		/// while reading.
		/// </summary>
		public string[] ReadMaterialNamesFromFile( string fileName )
		{
			if( !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "Material file not exists \"{0}\".", fileName );
				return new string[ 0 ];
			}

			try
			{
				Stream stream = VirtualFile.Open( fileName );
				StreamReader reader = new StreamReader( stream );

				List<string> list = new List<string>();
				while( !reader.EndOfStream )
				{
					string line = reader.ReadLine();

					// Splitting on spaces and tabs with empty entries removed ignores indentation,
					// so "  material Foo/Bar" gives "material" and "Foo/Bar".
					string[] words = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
					// Only lines whose first word is exactly "material" and that have a second
					// word contribute a name; lines such as "material" alone are skipped.
					if( words.Length >= 2 )
					{
						if( words[ 0 ] == "material" )
							list.Add( words[ 1 ] );
					}
				}
				reader.Close();

				stream.Close();

				return list.ToArray();
			}
			catch( Exception )
			{
				Log.Warning( "Invalid material file \"{0}\".", fileName );
				return new string[ 0 ];
			}
		}
	}
}
