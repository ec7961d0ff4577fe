/*
 * Horizontal alignment choice; Left is 0, so it is the default.
 */
namespace Engine.Renderer
{
    public enum HorizontalAlign
    {
        Left,
        Center,
        Right
    }
}
