/*
 * A WinForms control that edits a ScaleValue property of another object through reflection, with a
 * combo box for the scale type and two text boxes for X and Y. The constructor loads the current
 * value into the controls and only then sets ready. After that, every edit is written back through
 * UpdateProperty. Changing the type first converts the stored value into the new type's units
 * using the owner's parent, so the control keeps its place.
 */
using System;

using System.Windows.Forms;

using System.Reflection;

using Engine.UISystem;

namespace Editors
{
	partial class ScaleValueEditor
		: System.Windows.Forms.UserControl
	{
		private object propertyOwner;
		private PropertyInfo property;
		/// <summary>
		/// Gates writes back to the property; it is false during construction and while the type
		/// handler rewrites both text boxes, so the TextChanged events fired then push no
		/// half-updated values.
		/// </summary>
		private bool ready;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxX;
		private System.Windows.Forms.TextBox textBoxY;

		public ScaleValueEditor( object propertyOwner, PropertyInfo property )
		{
			this.propertyOwner = propertyOwner;
			this.property = property;

			InitializeComponent();

			var value = (Engine.UISystem.EControl.ScaleValue) property.GetValue( propertyOwner, null );
			// The combo index is cast straight to and from the ScaleType enum, so the item order
			// must match the enum's order.
			comboBoxType.SelectedIndex = ( int ) value.Type;
			textBoxX.Text = value.Value.X.ToString();
			textBoxY.Text = value.Value.Y.ToString();

			ready = true;
		}

		public Engine.UISystem.EControl.ScaleValue ReadScaleValue()
		{
			Engine.UISystem.EControl.ScaleValue value = new Engine.UISystem.EControl.ScaleValue();
			value.Type = ( Engine.UISystem.EControl.ScaleType )comboBoxType.SelectedIndex;
			float x;
			float y;

			// A failed parse leaves zero, so unreadable text writes 0 for that axis.
			float.TryParse( textBoxX.Text, out x );
			float.TryParse( textBoxY.Text, out y );

			value.Value = new Engine.MathEx.Vec2( x, y );

			return value;
		}

		void UpdateProperty()
		{
			if( property != null )
			{
				if( ready )
				{
					property.SetValue( propertyOwner, ReadScaleValue(), null );
				}
			}
		}

		void comboBoxType_SelectedIndexChanged( object sender, EventArgs e )
		{
			if( !ready )
				return;

			ready = false;

			Engine.UISystem.EControl.ScaleValue v;
			// The property still holds the old type here, because ready was false when the combo
			// changed, so no write happened yet.
			v = ( Engine.UISystem.EControl.ScaleValue ) property.GetValue( propertyOwner, null );

			var type = ( Engine.UISystem.EControl.ScaleType ) comboBoxType.SelectedIndex;
			// The owner must be an EControl with a non-null Parent; the value goes to the parent's
			// local offset and then back out in the new type's terms.
			var parent = ( ( Engine.UISystem.EControl ) propertyOwner ).Parent;
			var local = parent.GetLocalOffsetByValue( v );
			var offset = parent.GetOffsetByTypeFromLocal( type, local );

			textBoxX.Text = offset.X.ToString();
			textBoxY.Text = offset.Y.ToString();

			ready = true;

			// A single write after both boxes are filled stores the new type together with the
			// converted X and Y.
			UpdateProperty();
		}

		void textBoxX_TextChanged( object sender, EventArgs e )
		{
			UpdateProperty();
		}

		void textBoxY_TextChanged( object sender, EventArgs e )
		{
			UpdateProperty();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
				components.Dispose();
			base.Dispose( disposing );
		}
	}
}
