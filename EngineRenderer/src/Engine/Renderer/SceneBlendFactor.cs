/*
 * Scene blend factors numbered 0 to 9 in declared order, so One is 0 and Zero is 1.
 */
namespace Engine.Renderer
{
    public enum SceneBlendFactor
    {
        One,
        Zero,
        DestColor,
        SourceColor,
        OneMinusDestColor,
        OneMinusSourceColor,
        DestAlpha,
        SourceAlpha,
        OneMinusDestAlpha,
        OneMinusSourceAlpha
    }
}
