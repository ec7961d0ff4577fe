namespace EditorBase
{
	partial class ChooseResourceForm
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList( this.components );
			this.imageList2 = new System.Windows.Forms.ImageList( this.components );
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// imageList1: [0] folders and the root, [1] files of no known type and the null entry;
			// blank placeholders.
			//
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size( 16, 16 );
			this.imageList1.Images.Add( new System.Drawing.Bitmap( 16, 16 ) );
			this.imageList1.Images.Add( new System.Drawing.Bitmap( 16, 16 ) );
			//
			// treeView
			//
			this.treeView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.treeView.HideSelection = false;
			this.treeView.ImageList = this.imageList1;
			this.treeView.Location = new System.Drawing.Point( 12, 12 );
			this.treeView.Size = new System.Drawing.Size( 300, 330 );
			this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler( this.treeView_NodeMouseDoubleClick );
			this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler( this.treeView_KeyDown );
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.treeView_AfterSelect );
			//
			// buttonOK
			//
			this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point( 156, 350 );
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.Text = "OK";
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 237, 350 );
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.Text = "Cancel";
			//
			// ChooseResourceForm
			//
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 324, 385 );
			this.Controls.Add( this.treeView );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Resource";
			this.ResumeLayout( false );
		}
	}
}
