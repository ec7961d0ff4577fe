// Stands in for the native renderer (Ogre): the native renderable of the GUI renderer (render
// operation data plus the vertices it holds) and the GUI vertex.
using System.Runtime.InteropServices;

[StructLayout( LayoutKind.Sequential )]
internal unsafe partial struct BufferVertex
{
	public Ogre.Vector3 pos;
	public uint color;
	public Ogre.Vector2 tex_coord;
}

internal unsafe partial struct GuiRendererItemRenderable
{
	public Ogre.MaterialPtr material;
	/// <summary>A RenderOperationType value.</summary>
	public int operationType;
	public Ogre.VertexData* vertexData;
	public TransformData* transformData;
	/// <summary>The vertices of the item (a block of vertexCapacity), vertexCount of them in use.</summary>
	public BufferVertex* vertices;
	public int vertexCount;
	public int vertexCapacity;

	internal unsafe partial struct TransformData
	{
		public Ogre.Vector3 position;
		public Ogre.Quaternion orientation;
		public Ogre.Matrix4 worldMatrix;
	}
}
