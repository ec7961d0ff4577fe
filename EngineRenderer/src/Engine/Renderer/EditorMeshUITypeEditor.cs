using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// The control for entering a <see cref="Mesh"/> name: the chosen mesh file's name.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class EditorMeshUITypeEditor : UITypeEditor
	{
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string fileName = (string)value ?? "";
			// When the dialog is cancelled the original value is returned unchanged.
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "Mesh", ref fileName, null ) )
				return fileName ?? "";
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
