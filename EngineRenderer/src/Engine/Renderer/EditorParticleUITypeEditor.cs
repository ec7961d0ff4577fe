using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using Engine.FileSystem;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// The control for entering a <see cref="ParticleSystem"/> template name: the first template of
	/// the chosen particle script.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class EditorParticleUITypeEditor : UITypeEditor
	{
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string fileName = "";
			// When the dialog is cancelled the original value is returned unchanged.
			if( !ResourceUtils.DoUITypeEditorEditValueDelegate( "ParticleSystem", ref fileName, null ) )
				return value;
			if( string.IsNullOrEmpty( fileName ) )
				return "";
			using( StreamReader reader = new StreamReader( VirtualFile.Open( fileName ) ) )
			{
				// The template name is the first word of the first line that is not a comment.
				while( !reader.EndOfStream )
				{
					string line = reader.ReadLine().Trim();
					if( line.Length != 0 && !line.StartsWith( "//" ) )
						return line.Split( ' ', '\t' )[ 0 ];
				}
			}
			return "";
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
