/*
 * Shows a tree of OptionsLeaf pages and edits the selected page's leaf in a property grid. The
 * AddLeaf overloads build tree nodes tagged with their leaf, and each leaf image goes into a
 * shared image list. When the dialog closes with OK, every leaf in every subtree must accept
 * before any leaf's OnOK is called. The selected node's path is kept in a static field, so the
 * next dialog reopens on that page.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Engine;

#endregion

namespace EditorBase
{
	/// <summary>
	/// The options for the editor dialog.
	/// </summary>
	public partial class OptionsDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TreeView treeViewFolders;
		private System.Windows.Forms.PropertyGrid propertyGrid;

		private System.Windows.Forms.GroupBox groupBoxOptions;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.ImageList imageListTree;

		public OptionsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Adds a page to editor options dialog.
		/// </summary>
		/// <param name="leaf">Editor's options panel to add.</param>
		public void AddLeaf( OptionsLeaf leaf, bool selected )
		{
			// The node's text and Name both come from leaf.ToString(), so the path saved on close
			// is made of these strings.
			TreeNode node = new TreeNode( leaf.ToString() );
			node.Name = leaf.ToString();

			node.Tag = leaf;

			Image img = leaf.GetImage();
			if( img != null )
			{
				imageListTree.Images.Add( img );
				// Each image is appended, so the new image's index is the last slot; the same
				// index is used for the selected state.
				node.ImageIndex = imageListTree.Images.Count - 1;
				node.SelectedImageIndex = node.ImageIndex;
			}

			treeViewFolders.Nodes.Add( node );

			if( selected )
				treeViewFolders.SelectedNode = node;
		}

		public void AddLeaf( OptionsLeaf leaf )
		{
			AddLeaf( leaf, false );
		}

		public void AddLeaf( OptionsLeaf leaf, OptionsLeaf parentLeaf, bool selected )
		{
			// parentLeaf must already be in the tree, because the lookup returns null when no node
			// holds that exact object.
			TreeNode parentNode = GetNodeByTag( parentLeaf );
			TreeNode node = new TreeNode( leaf.ToString() );
			node.Name = leaf.ToString();

			node.Tag = leaf;

			Image img = leaf.GetImage();
			if( img != null )
			{
				imageListTree.Images.Add( img );
				node.ImageIndex = imageListTree.Images.Count - 1;
				node.SelectedImageIndex = node.ImageIndex;
			}

			parentNode.Nodes.Add( node );
			parentNode.Expand();

			if( selected )
				treeViewFolders.SelectedNode = node;
		}

		public void AddLeaf( OptionsLeaf leaf, OptionsLeaf parentLeaf )
		{
			AddLeaf( leaf, parentLeaf, false );
		}

		private void OnTreeFolders_AfterSelect( object sender, System.Windows.Forms.TreeViewEventArgs e )
		{
			// Tag holds the OptionsLeaf itself, so the grid edits that object directly.
			propertyGrid.SelectedObject = e.Node.Tag;
		}

		private bool IsAllOptionsIsAllowOK( TreeNode node )
		{
			// The search is depth-first and stops at the first leaf that refuses; the cast needs
			// every Tag to be an OptionsLeaf, which AddLeaf provides.
			if( !( (OptionsLeaf)node.Tag ).OnIsAllowOK() )
				return false;
			foreach( TreeNode subNode in node.Nodes )
			{
				if( !IsAllOptionsIsAllowOK( subNode ) )
					return false;
			}

			return true;
		}

		private void CallOptionsOnOK( TreeNode node )
		{
			( (OptionsLeaf)node.Tag ).OnOK();

			foreach( TreeNode subNode in node.Nodes )
				CallOptionsOnOK( subNode );
		}

		/// <summary>
		/// Static, so it is shared by all dialogs; an empty path means no page is remembered.
		/// </summary>
		static string savedSelectedNodePath = "";

		private void OptionsDialog_Load( object sender, EventArgs e )
		{
			//restore last selected tab
			if( savedSelectedNodePath != null && treeViewFolders.SelectedNode == null )
			{
				TreeNode node = TreeViewUtils.GetNodeByFullPath(
					treeViewFolders, savedSelectedNodePath );
				if( node != null )
					treeViewFolders.SelectedNode = node;
			}
		}

		private void OptionsDialog_FormClosing( object sender, FormClosingEventArgs e )
		{
			if( DialogResult == DialogResult.OK )
			{
				//check for ok blocking
				foreach( TreeNode node in treeViewFolders.Nodes )
				{
					// Every subtree is checked before any OnOK runs, so either no leaf commits or
					// all of them do.
					if( !IsAllOptionsIsAllowOK( node ) )
					{
						// This selects the top-level node, not the descendant that refused.
						treeViewFolders.SelectedNode = node;
						e.Cancel = true;
						return;
					}
				}
				foreach( TreeNode node in treeViewFolders.Nodes )
					CallOptionsOnOK( node );
			}

			// The path is only saved when an OK close goes ahead, so a cancelled close keeps the
			// previous path.
			if( DialogResult == DialogResult.OK )
			{
				TreeNode node = treeViewFolders.SelectedNode;
				if( node != null )
					savedSelectedNodePath = node.FullPath;
				else
					savedSelectedNodePath = "";
			}
		}

		private TreeNode FindNodeByTag( TreeNode node, object tag )
		{
			// Tags are compared as objects, so this is reference equality.
			if( node.Tag == tag )
				return node;

			foreach( TreeNode subNode in node.Nodes )
			{
				TreeNode result = FindNodeByTag( subNode, tag );
				if( result != null )
					return result;
			}

			return null;
		}

		private TreeNode GetNodeByTag( object tag )
		{
			foreach( TreeNode node in treeViewFolders.Nodes )
			{
				TreeNode result = FindNodeByTag( node, tag );
				if( result != null )
					return result;
			}

			return null;
		}
	}
}
