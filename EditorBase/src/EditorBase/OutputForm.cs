#region Using directives

using System.ComponentModel;
using System.Windows.Forms;
using Engine;
using WeifenLuo.WinFormsUI.Docking;

#endregion

namespace EditorBase
{
	/// <summary>
	/// Represents the window that is used to show the Output to the user.
	/// </summary>
	public partial class OutputForm : DockContent
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox richTextBox;

		public OutputForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		public RichTextBox RichTextBox
		{
			get { return richTextBox; }
		}

		/// <summary>
		/// Clears the intire Output window.
		/// </summary>
		public void Clear()
		{
			RichTextBox.Text = "";
		}

		/// <summary>
		/// Prints out the Text into the Output window.
		/// </summary>
		/// <param name="text">The Text to be printed out.</param>
		public void Print( string text )
		{
			//add line break
			RichTextBox.Text += text + "\r\n";

			//caret to end
			RichTextBox.Select( RichTextBox.Text.Length, 0 );
			RichTextBox.ScrollToCaret();
		}

		private void OnRichTextBoxOutput_PreviewKeyDown( object sender, PreviewKeyDownEventArgs e )
		{
			//hide on F4
			if( e.KeyCode == Keys.F4 )
				Hide();
		}
	}
}
