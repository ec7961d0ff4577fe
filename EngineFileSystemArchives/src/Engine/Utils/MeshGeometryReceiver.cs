using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Utils
{
	/// <summary>
	/// Hands out the vertices and triangle indices of a mesh file; the renderer implements it.
	/// </summary>
	public abstract class MeshGeometryReceiver
	{
		public abstract bool GetData( string meshFileName, out Vec3[] vertices, out int[] indices );
		public abstract bool GetData( string meshFileName, ref List<Vec3> vertices, ref List<int> indices );
	}
}
