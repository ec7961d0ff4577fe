/*
 * Modal property editor for a material name. It opens the resource dialog at the file that defines
 * the current material. When the user picks a file, it returns the name declared on that file's
 * first material or highlevelmaterial line. If the dialog is cancelled or reading fails, the
 * original value is kept.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing.Design; 
using System.Design;
using System.IO;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
using Engine;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// The control for entering <see cref="Material"/> name of <see cref="EditorMaterialInstance"/>.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class EditorMaterialUITypeEditor : UITypeEditor
	{
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, 
			object value )
		{
			string name = (string)value;

			//get full script file path
			string fileName = "";
			{
				if( name != null && name != "" )
				{
					Material material = MaterialManager.Instance.GetByName( name );
					if( material != null )
					{
						// The high-level material file is preferred over the material's own file
						// when one is recorded.
						if( material.ownerHighLevelMaterialFileName != null )
							fileName = material.ownerHighLevelMaterialFileName;
						else
							fileName = material.FileName;

						fileName = fileName.Replace( '/', '\\' );
					}
				}
			}

			// If the dialog is cancelled, the original value is returned unchanged; if it returns
			// an empty path, the name becomes empty.
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "Material", ref fileName, null ) )
			{
				if( fileName != null && fileName != "" )
				{
					try
					{
						Stream stream = VirtualFile.Open( fileName );
						StreamReader reader = new StreamReader( stream );

						string result = "";
						string[] words = null;
						// Blank lines, lines starting with //, and lines with fewer than two
						// space-separated words are skipped; result is reset so it stays empty
						// unless the loop breaks on a match.
						while( !reader.EndOfStream )
						{
							result = reader.ReadLine();
							result = result.Trim();
							if( result.Length == 0 )
								continue;
							if( result.Length >= 2 && result[ 0 ] == '/' && result[ 1 ] == '/' )
							{
								result = "";
								continue;
							}

							words = result.Split( " ".ToCharArray() );
							if( words.Length < 2 )
							{
								result = "";
								continue;
							}

							// The keyword is compared case-insensitively, so for the line
							// "Material Rock : Base", words[1] gives "Rock".
							if( string.Compare( words[ 0 ], "material", true ) == 0 || string.Compare( words[ 0 ], "highlevelmaterial", true ) == 0 )
								break;

							result = "";
						}
						// If no matching line was found, result is empty and an empty name is
						// returned.
						if( result.Length != 0 )
							result = words[ 1 ];

						reader.Dispose();
						stream.Close();

						return result;
					}
					catch( Exception e )
					{
						// Open or read errors are only logged, and the previous name is kept.
						Log.Warning( e.Message );
						return value;
					}
				}
				else
					return "";
			}
			else
				return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
