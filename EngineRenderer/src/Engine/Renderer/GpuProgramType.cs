/*
 * Kind of GPU program; VertexProgram is 0 and so the default.
 */
namespace Engine.Renderer
{
    public enum GpuProgramType
    {
        VertexProgram,
        FragmentProgram
    }
}
