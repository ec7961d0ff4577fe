/*
 * Edits a string property in a property grid through a drop-down TextEditorControl, returning the
 * control's text once the drop-down closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Engine.Utils;

namespace TextEditing
{
	/// <summary>
	/// Drop-down editor of a multi-line text property: a <see cref="TextEditorControl"/>.
	/// </summary>
	public class TextUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			// Without a service provider there is no editor service to show the drop-down, so the
			// base editor handles the value.
			if( provider == null )
				return base.EditValue( context, provider, value );

			TextEditorControl control = new TextEditorControl( (string)value );
			// DropDownControl blocks until the drop-down closes, so this flag is set only while
			// the control is shown.
			PropertyGridUtils.EditValueDropDownControlCreated = true;
			( (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) ) ).DropDownControl( control );
			PropertyGridUtils.EditValueDropDownControlCreated = false;
			return control.GetText();
		}
	}
}
