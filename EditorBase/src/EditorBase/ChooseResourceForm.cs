/*
 * Shows a dialog where the user picks one file from the engine's virtual file system, filtered by
 * resource type, by file extension and by an optional predicate. Init fills the tree by calling
 * AddDirectory recursively from the virtual root; AddDirectory creates folder nodes and AddFile
 * creates file nodes. Folders left empty are pruned, the tree is sorted, and one node is
 * preselected. Only file nodes, whose Tag holds the full path, and the optional null entry enable
 * OK. FilePath rebuilds the chosen path from the selected node's ancestors. Defining TRACE keeps
 * the Trace.Assert in FilePath compiled in.
 */
#define TRACE

#region Using directives

using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Engine.FileSystem;

#endregion

namespace EditorBase
{
	public partial class ChooseResourceForm : Form
	{
		#region Fields

		IContainer components;
		TreeView treeView;
		Button buttonOK;
		Button buttonCancel;
		ImageList imageList1;
		ImageList imageList2;

		ResourceType resourceType;
		/// <summary>
		/// When true, AddDirectory skips every folder whose name matches a decoded name, compared
		/// ignoring case.
		/// </summary>
		bool hideSpecialDirectory = false;

		bool allowChooseNull;
		Predicate<string> shouldAddDelegate;

		TreeNode rootNode;
		TreeNode nullNode;

		/// <summary>
		/// Static, so all instances share it; Init falls back to it only when no currentPath is
		/// given.
		/// </summary>
		static string currentHelperDirectoryName;

		#endregion

		#region Constructor / Destructor

		public ChooseResourceForm( ResourceType resourceType, bool allowChooseNull,
								   Predicate<string> shouldAddDelegate, string currentPath )
		{
			InitializeComponent();

			nullNode = null;

			this.resourceType = resourceType;
			// With a null resource type, every file is offered and no folder is hidden.
			if( resourceType != null )
				hideSpecialDirectory = resourceType.Name == StringTransforms.DecodeBase64Unicode( "TQBlAHMAaAA=" );
			this.allowChooseNull = allowChooseNull;
			this.shouldAddDelegate = shouldAddDelegate;

			// Must run last, because the tree build reads resourceType, hideSpecialDirectory,
			// shouldAddDelegate and allowChooseNull.
			Init( currentPath );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if( components != null )
					components.Dispose();
			base.Dispose( disposing );
		}

		#endregion

		#region Init

		void Init( string currentPath )
		{
			treeView.BeginUpdate();

			treeView.Nodes.Clear();
			// Images 0 and 1 are kept: 0 is the folder icon and 1 is the icon for the null entry
			// and for files without a type icon. Type icons are appended after them on every Init.
			while( imageList1.Images.Count > 2 )
				imageList1.Images.RemoveAt( 2 );

			//add the icons of the resource types to the image list
			foreach( ResourceType type in ResourceTypeManager.Instance.Types )
			{
				System.Drawing.Image currentIcon = type.Icon;
				if( currentIcon != null )
				{
					int iconIndex = imageList1.Images.Count;
					imageList1.Images.Add( currentIcon );
					// The icon's Tag records its index so AddFile can look it up later by type.
					currentIcon.Tag = iconIndex;
				}
			}

			rootNode = new TreeNode( StringTransforms.DecodeBase64Unicode( "RABhAHQAYQA=" ), 0, 0 );
			treeView.Nodes.Add( rootNode );

			// An empty directory name stands for the virtual root.
			AddDirectory( "", rootNode );

			treeView.TreeViewNodeSorter = new TreeNodeSorter();
			treeView.Sort();

			rootNode.Expand();
			// If the root holds a single folder, that folder is expanded as well.
			if( rootNode.Nodes.Count == 1 )
			{
				TreeNode node = rootNode.Nodes[ 0 ];
				node.Expand();
			}

			//choose the current node
			bool processed = false;

			string path = currentPath;
			if( !string.IsNullOrEmpty( path ) )
			{
				TreeNode currentNode;
				currentNode = GetNodeFromPath( currentPath );
				if( currentNode != null )
				{
					TreeViewUtils.ExpandAllPathToNode( currentNode );
					treeView.SelectedNode = currentNode;
					processed = true;
				}
			}

			path = currentHelperDirectoryName;
			// If a currentPath was given but not found, this fallback and the null entry are both
			// skipped, and the first top-level node gets selected.
			if( !processed && string.IsNullOrEmpty( currentPath ) && !string.IsNullOrEmpty( path ) )
			{
				TreeNode currentNode;
				currentNode = GetNodeFromPath( currentHelperDirectoryName );
				if( currentNode != null )
				{
					TreeViewUtils.ExpandAllPathToNode( currentNode );
					treeView.SelectedNode = currentNode;
					processed = true;
				}
			}

			if( allowChooseNull )
			{
				int nullIcon = 1;
				int nullIconSelected = 1;
				nullNode = new TreeNode( StringTransforms.DecodeBase64Unicode( "KABOAHUAbABsACkA" ), nullIcon, nullIconSelected );
				nullNode.Name = nullNode.Text;
				treeView.Nodes.Add( nullNode );

				if( string.IsNullOrEmpty( currentPath ) && !processed )
				{
					treeView.SelectedNode = nullNode;
					processed = true;
				}
			}

			// The last fallback, which in practice selects the root node.
			if( !processed && treeView.Nodes.Count != 0 )
			{
				treeView.SelectedNode = treeView.Nodes[ 0 ];
				processed = true;
			}

			treeView.EndUpdate();
		}

		void AddDirectory( string dirName, TreeNode node )
		{
			foreach( string name in VirtualDirectory.GetDirectories( dirName ) )
			{
				string shortName = Path.GetFileName( name );

				if( hideSpecialDirectory && string.Compare( shortName,
					StringTransforms.DecodeBase64Unicode( "XwBTAHQAYQB0AGkAYwBHAGUAbwBtAGUAdAByAHkAQwBhAGMAaABlAA==" ), true ) == 0 )
					continue;

				int iconIndex = 0;
				int iconSelectedIndex = 0;

				TreeNode treeNode = new TreeNode( shortName, iconIndex, iconSelectedIndex );
				treeNode.Name = treeNode.Text;

				node.Nodes.Add( treeNode );
				AddDirectory( name, treeNode );
				// Pruning keeps only folders that lead to at least one accepted file, so the user
				// never browses dead ends.
				if( treeNode.Nodes.Count == 0 )
					treeNode.Remove();
			}

			string wildcard;
			// With exactly one extension the file system does the filtering through the wildcard.
			// Otherwise all files are listed and checked against the extension list below.
			if( resourceType != null && resourceType.Extensions.Length == 1 )
				wildcard = StringTransforms.DecodeBase64Unicode( "KgAuAA==" ) + resourceType.Extensions[ 0 ];
			else
				wildcard = StringTransforms.DecodeBase64Unicode( "KgA=" );

			foreach( string file in VirtualDirectory.GetFiles( dirName, wildcard ) )
			{
				// The predicate receives the full virtual path of the file, not just its name.
				if( shouldAddDelegate != null && !shouldAddDelegate( file ) )
					continue;

				if( resourceType != null && resourceType.Extensions.Length != 1 )
				{
					string ext = Path.GetExtension( file );
					// Strips the leading dot, so "a.png" gives ".png" and then "png", which is
					// compared case-insensitively.
					if( ext.Length > 0 )
						ext = ext.Substring( 1 );

					bool add = false;
					foreach( string extension in resourceType.Extensions )
					{
						int cmp = string.Compare( ext, extension, true );
						if( cmp == 0 )
						{
							add = true;
							break;
						}
					}

					if( !add )
						continue;
				}

				AddFile( node, file );
			}
		}

		void AddFile( TreeNode node, string fileName )
		{
			string shortName = Path.GetFileName( fileName );

			int iconIndex = 1;

			string extension = Path.GetExtension( shortName );
			if( !string.IsNullOrEmpty( extension ) )
			{
				extension = extension.Substring( 1 );

				ResourceType type = ResourceTypeManager.Instance.GetByExtension( extension );
				if( type != null && type.Icon != null )
					iconIndex = (int)type.Icon.Tag;
			}

			TreeNode treeNode = new TreeNode( shortName, iconIndex, iconIndex );
			treeNode.Name = treeNode.Text;
			// A non-null Tag marks a node as a file, which treeView_AfterSelect uses to enable OK.
			treeNode.Tag = fileName;

			node.Nodes.Add( treeNode );
		}

		#endregion

		#region Utils

		/// <summary>
		/// Each segment is looked up by key in Nodes; this works because Name is always set to
		/// Text. Any missing segment returns null, and an empty path returns the root.
		/// </summary>
		TreeNode GetNodeFromPath( string path )
		{
			if( path == null || path == "" )
				return rootNode;

			string[] names = path.Split( StringTransforms.DecodeBase64Unicode( "XAAvAA==" ).ToCharArray() );

			TreeNode currentNode = rootNode;
			foreach( string name in names )
			{
				currentNode = currentNode.Nodes[ name ];
				if( currentNode == null )
					return null;
			}
			return currentNode;
		}

		string GetNodePath( TreeNode item )
		{
			string file = "";

			// The top-level node is skipped, so the root's text never appears in the result. Root
			// > "Textures" > "a.png" yields "Textures", a decoded separator, then "a.png".
			for( TreeNode node = item; node != null; node = node.Parent )
			{
				if( node.Parent == null )
					continue;

				if( file != "" )
					file = node.Text + StringTransforms.DecodeBase64Unicode( "XAA=" ) + file;
				else
					file = node.Text;
			}

			return file;
		}

		#endregion

		#region Properties

		public string FilePath
		{
			get
			{
				Trace.Assert( treeView.SelectedNode != null );
				// The null entry yields an empty string rather than a path.
				if( allowChooseNull )
					if( treeView.SelectedNode == nullNode )
						return "";

				return GetNodePath( treeView.SelectedNode );
			}
		}

		public static string CurrentHelperDirectoryName
		{
			get { return currentHelperDirectoryName; }
			set { currentHelperDirectoryName = value; }
		}

		#endregion

		#region Events

		void treeView_NodeMouseDoubleClick( object sender, TreeNodeMouseClickEventArgs e )
		{
			//is already selected
			if( e.Node != treeView.SelectedNode )
				return;
			// OK is only enabled for files or the null entry, so double-clicking a folder just
			// toggles it.
			if( !buttonOK.Enabled )
				return;
			//select
			DialogResult = DialogResult.OK;
			Close();
		}

		void treeView_KeyDown( object sender, KeyEventArgs e )
		{
			if( e.KeyCode == Keys.Return )
			{
				if( buttonOK.Enabled )
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		void treeView_AfterSelect( object sender, TreeViewEventArgs e )
		{
			if( e.Node == null )
			{
				buttonOK.Enabled = false;
				return;
			}

			if( allowChooseNull )
				if( e.Node == nullNode )
				{
					buttonOK.Enabled = true;
					return;
				}

			// Folders and the root have a null Tag, so they leave OK disabled.
			buttonOK.Enabled = e.Node.Tag != null;
		}

		#endregion

		/// <summary>
		/// Nodes that have children, meaning folders after pruning, sort before files. Ties are
		/// ordered by Text using culture-sensitive string comparison.
		/// </summary>
		private class TreeNodeSorter : IComparer
		{
			public int Compare( object x, object y )
			{
				TreeNode tx = ( TreeNode )x;
				TreeNode ty = ( TreeNode )y;

				//nodes with children go first
				if( tx.Nodes.Count != 0 && ty.Nodes.Count == 0 ) return -1;
				if( tx.Nodes.Count == 0 && ty.Nodes.Count != 0 ) return 1;
				return tx.Text.CompareTo( ty.Text );
			}
		}
	}
}
