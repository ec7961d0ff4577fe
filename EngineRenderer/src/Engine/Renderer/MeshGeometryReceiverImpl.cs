/*
 * Supplies mesh geometry by loading the named mesh through MeshManager and passing the extraction
 * to the mesh's GetSomeGeometry. One overload returns new arrays and the other fills the caller's
 * lists; both return false when the load gives null.
 */
#region Using directives

using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;

#endregion

namespace Engine.Renderer
{
	class MeshGeometryReceiverImpl : MeshGeometryReceiver
	{
		internal static void Shutdown()
		{
		}

		public override bool GetData( string meshFileName, out Vec3[] vertices, out int[] indices)
		{
			var mesh = MeshManager.Instance.Load( meshFileName );
			if( mesh == null )
			{
				// Out parameters must be assigned even on failure.
				vertices = null;
				indices = null;
				return false;
			}
			mesh.GetSomeGeometry( out vertices, out indices );
			return true;
		}

		public override bool GetData( string meshFileName, ref List<Vec3> vertices, ref List<int> indices )
		{
			var mesh = MeshManager.Instance.Load( meshFileName );
			// On failure the caller's lists are left untouched.
			if( mesh == null )
				return false;
			mesh.GetSomeGeometry( ref vertices, ref indices );
			return true;
		}
	}
}
