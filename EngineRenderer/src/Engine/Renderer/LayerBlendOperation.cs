/*
 * Layer blend operation numbered 0 to 3; Replace is the default.
 */
namespace Engine.Renderer
{
    public enum LayerBlendOperation
    {
        Replace,
        Add,
        Modulate,
        AlphaBlend
    }
}
