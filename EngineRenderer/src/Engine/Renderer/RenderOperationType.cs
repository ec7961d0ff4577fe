/*
 * Primitive type to draw; values run 1 to 6, so 0 names none.
 */
namespace Engine.Renderer
{
    public enum RenderOperationType
    {
        PointList = 1,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip,
        TriangleFan
    }
}
