/*
 * Wraps a native vertex pose keyframe, keeping its typed pointer beside the base pointer.
 */
namespace Engine.Renderer
{
	public partial class VertexPoseKeyFrame
	{
		internal unsafe VertexPoseKeyFrame( Ogre.VertexPoseKeyFrame* realObject )
			: base( (Ogre.KeyFrame*)realObject )
		{
			this.realObject = realObject;
		}
	}
}
