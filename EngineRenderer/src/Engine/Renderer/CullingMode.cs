/*
 * Culling choice whose values start at 1, so default(CullingMode) is 0 and names no member.
 */
namespace Engine.Renderer
{
    public enum CullingMode
    {
        None        = 1,
        Clockwise   = 2,
        Anticlockwise = 3
    }
}
