using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Engine.Utils
{
	/// <summary>
	/// The property-grid editor of a sound file name (EVideoBox.FileName): the editor
	/// application's resource chooser picks the file.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class EditorSoundUITypeEditor : UITypeEditor
	{
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string fileName = (string)value;
			// When the chooser is cancelled the original value is returned unchanged.
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "Sound", ref fileName, null ) )
				return fileName;
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
