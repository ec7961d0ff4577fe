/*
 * Chooses a constant or proportional vertex reduction quota; Constant is 0.
 */
namespace Engine.Renderer
{
    public enum ProgressiveMeshVertexReductionQuota
    {
        Constant,
        Proportional
    }
}
