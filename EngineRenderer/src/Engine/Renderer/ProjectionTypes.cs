/*
 * Projection kind; Orthographic is 0, so it is the default.
 */
namespace Engine.Renderer
{
    public enum ProjectionTypes
    {
        Orthographic,
        Perspective
    }
}
