namespace EditorBase
{
	partial class OKCancelTextBoxDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox textBox;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label = new System.Windows.Forms.Label();
			this.textBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			//
			// label
			//
			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point( 12, 12 );
			//
			// textBox
			//
			this.textBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.textBox.Location = new System.Drawing.Point( 12, 32 );
			this.textBox.Size = new System.Drawing.Size( 300, 20 );
			//
			// buttonOK
			//
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point( 156, 66 );
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.Text = "OK";
			//
			// buttonCancel
			//
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 237, 66 );
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.Text = "Cancel";
			//
			// OKCancelTextBoxDialog
			//
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 324, 101 );
			this.Controls.Add( this.label );
			this.Controls.Add( this.textBox );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.OKCancelTextBoxDialog_FormClosing );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
