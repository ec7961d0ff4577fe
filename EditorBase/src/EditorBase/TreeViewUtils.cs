using System;
using System.Windows.Forms;

namespace EditorBase
{
	public static class TreeViewUtils
	{
		/// <summary>
		/// Expands every parent of the node, so that the node can be seen.
		/// </summary>
		public static void ExpandAllPathToNode( TreeNode node )
		{
			for( TreeNode parent = node.Parent; parent != null; parent = parent.Parent )
				parent.Expand();
		}

		/// <summary>
		/// Finds a node by its <see cref="TreeNode.FullPath"/>; null when a part of the path is not
		/// found.
		/// </summary>
		public static TreeNode GetNodeByFullPath( TreeView treeView, string fullPath )
		{
			TreeNodeCollection nodes = treeView.Nodes;
			TreeNode node = null;
			foreach( string name in fullPath.Split( new string[] { treeView.PathSeparator }, StringSplitOptions.None ) )
			{
				node = null;
				foreach( TreeNode child in nodes )
				{
					if( child.Text == name )
					{
						node = child;
						break;
					}
				}
				if( node == null )
					return null;
				nodes = node.Nodes;
			}
			return node;
		}
	}
}
