namespace EditorBase
{
	partial class OptionsDialog
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeViewFolders = new System.Windows.Forms.TreeView();
			this.imageListTree = new System.Windows.Forms.ImageList( this.components );
			this.groupBoxOptions = new System.Windows.Forms.GroupBox();
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBoxOptions.SuspendLayout();
			this.SuspendLayout();
			//
			// imageListTree
			//
			this.imageListTree.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListTree.ImageSize = new System.Drawing.Size( 16, 16 );
			//
			// treeViewFolders
			//
			this.treeViewFolders.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.treeViewFolders.HideSelection = false;
			this.treeViewFolders.ImageList = this.imageListTree;
			this.treeViewFolders.Location = new System.Drawing.Point( 12, 12 );
			this.treeViewFolders.Size = new System.Drawing.Size( 160, 330 );
			this.treeViewFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.OnTreeFolders_AfterSelect );
			//
			// propertyGrid
			//
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.ToolbarVisible = false;
			//
			// groupBoxOptions
			//
			this.groupBoxOptions.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.groupBoxOptions.Controls.Add( this.propertyGrid );
			this.groupBoxOptions.Location = new System.Drawing.Point( 180, 6 );
			this.groupBoxOptions.Size = new System.Drawing.Size( 352, 336 );
			this.groupBoxOptions.Text = "Options";
			//
			// buttonApply
			//
			this.buttonApply.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonApply.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonApply.Location = new System.Drawing.Point( 376, 350 );
			this.buttonApply.Size = new System.Drawing.Size( 75, 23 );
			this.buttonApply.Text = "OK";
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 457, 350 );
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.Text = "Cancel";
			//
			// OptionsDialog
			//
			this.AcceptButton = this.buttonApply;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 544, 385 );
			this.Controls.Add( this.treeViewFolders );
			this.Controls.Add( this.groupBoxOptions );
			this.Controls.Add( this.buttonApply );
			this.Controls.Add( this.buttonCancel );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Load += new System.EventHandler( this.OptionsDialog_Load );
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.OptionsDialog_FormClosing );
			this.groupBoxOptions.ResumeLayout( false );
			this.ResumeLayout( false );
		}
	}
}
