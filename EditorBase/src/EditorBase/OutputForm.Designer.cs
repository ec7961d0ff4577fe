namespace EditorBase
{
	partial class OutputForm
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			//
			// richTextBox
			//
			this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox.ReadOnly = true;
			this.richTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler( this.OnRichTextBoxOutput_PreviewKeyDown );
			// Mono raises no PreviewKeyDown for a RichTextBox, so its KeyDown hands the key on.
			this.richTextBox.KeyDown += delegate( object sender, System.Windows.Forms.KeyEventArgs e )
			{
				this.OnRichTextBoxOutput_PreviewKeyDown( sender, new System.Windows.Forms.PreviewKeyDownEventArgs( e.KeyData ) );
			};
			//
			// OutputForm
			//
			this.ClientSize = new System.Drawing.Size( 600, 150 );
			this.Controls.Add( this.richTextBox );
			this.HideOnClose = true;
			this.Text = "Output";
			this.ResumeLayout( false );
		}
	}
}
