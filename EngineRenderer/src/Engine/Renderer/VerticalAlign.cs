/*
 * Vertical alignment choice; Top is 0, so it is the default.
 */
namespace Engine.Renderer
{
    public enum VerticalAlign
    {
        Top,
        Center,
        Bottom
    }
}
