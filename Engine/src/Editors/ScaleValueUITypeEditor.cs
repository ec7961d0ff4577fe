/*
 * Shows a ScaleValueEditor, bound by reflection to the edited EControl property, in the property
 * grid's drop-down and returns its value once it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Engine.Utils;

namespace Editors
{
	/// <summary>
	/// Drop-down editor of a control's ScaleValue property: a <see cref="ScaleValueEditor"/>,
	/// which writes the property while it is edited.
	/// </summary>
	public class ScaleValueUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			// Every other case goes to the base editor.
			if( provider == null || context == null || !( context.Instance is Engine.UISystem.EControl ) )
				return base.EditValue( context, provider, value );

			// The property is looked up by the descriptor's name on the instance's runtime type.
			ScaleValueEditor editor = new ScaleValueEditor( context.Instance,
				context.Instance.GetType().GetProperty( context.PropertyDescriptor.Name ) );
			// DropDownControl blocks until the drop-down closes, so this flag is set only while
			// the editor shows.
			PropertyGridUtils.EditValueDropDownControlCreated = true;
			( (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) ) ).DropDownControl( editor );
			PropertyGridUtils.EditValueDropDownControlCreated = false;
			return editor.ReadScaleValue();
		}
	}
}
