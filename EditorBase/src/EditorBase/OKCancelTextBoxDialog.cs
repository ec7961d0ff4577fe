/*
 * Text-entry dialog: when it closes with OK, it passes the text to the beforeOK callback and stays
 * open if the callback returns false.
 */
using System.Windows.Forms;

namespace EditorBase
{
	public partial class OKCancelTextBoxDialog : Form
	{
		BeforeOKDelegate beforeOK;

		public OKCancelTextBoxDialog( string textBoxText, string labelText, string caption, BeforeOKDelegate beforeOKHandler )
		{
			beforeOK = beforeOKHandler;
			InitializeComponent();

			textBox.Text = textBoxText;
			label.Text = labelText;
			Text = caption;
		}

		public string TextBoxText
		{
			get { return textBox.Text; }
		}

		private void OKCancelTextBoxDialog_FormClosing( object sender, FormClosingEventArgs e )
		{
			// The callback is skipped for any other result, such as Cancel.
			if( DialogResult == DialogResult.OK )
			{
				if( !beforeOK( TextBoxText ) )
					e.Cancel = true;
			}
		}

	}
}
