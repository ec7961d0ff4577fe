/*
 * Hosts a borderless, multiline, non-wrapping text box that fills the control, preloads it with
 * the given string and reads it back through GetText.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace TextEditing
{
	class TextEditorControl : UserControl
	{
		private IContainer components = null;
		private TextBox textBox;

		public TextEditorControl( string value )
		{
			InitializeComponent();
			// This must follow InitializeComponent, which is what creates textBox.
			textBox.Text = value;
		}

		public string GetText()
		{
			return textBox.Text;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			textBox = new TextBox();
			SuspendLayout();
			textBox.AcceptsReturn = true;
			textBox.BorderStyle = BorderStyle.None;
			textBox.Dock = DockStyle.Fill;
			textBox.Location = new System.Drawing.Point( 0, 0 );
			textBox.Multiline = true;
			textBox.Name = StringHelpers.DecodeBase64Unicode( "dABlAHgAdABCAG8AeAA=" );
			textBox.Size = new System.Drawing.Size( 273, 153 );
			textBox.TabIndex = 0;
			textBox.WordWrap = false;
			AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = System.Drawing.SystemColors.Control;
			Controls.Add( textBox );
			Name = StringHelpers.DecodeBase64Unicode( "RQBDAG8AbgB0AHIAbwBsAFQAZQB4AHQARQBkAGkAdABvAHIAQwBvAG4AdAByAG8AbAA=" );
			Size = new System.Drawing.Size( 273, 153 );
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
