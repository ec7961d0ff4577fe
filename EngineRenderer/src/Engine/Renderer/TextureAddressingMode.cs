/*
 * Texture addressing mode numbered 0 to 3; Wrap is 0 and the default.
 */
namespace Engine.Renderer
{
    public enum TextureAddressingMode
    {
        Wrap,
        Mirror,
        Clamp,
        Border,
    };
}
