/*
 * Vertex animation kind; None is 0, so a default value means None.
 */
namespace Engine.Renderer
{
    public enum VertexAnimationType
    {
        None,
        Morph,
        Pose
    }
}
