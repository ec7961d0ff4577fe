/*
 * Light kind numbered 0 to 2; Point is 0 and the default.
 */
namespace Engine.Renderer
{
    public enum RenderLightType
    {
        Point,
        Directional,
        Spot,
    }
}
