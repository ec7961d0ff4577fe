namespace Engine.Renderer
{
    /// <summary>
    /// None is 0, and values run from 0 to 7 without gaps.
    /// </summary>
    public enum ShadowTechniques
    {
        None = 0, //No shadows
        ShadowmapLow = 1, // Standard shadowmap technique using a single shadowmap texture for low result.
        ShadowmapHigh = 2, // Standard shadowmap technique using a single shadowmap texture for high result.
        ShadowmapFFPModulative = 3, 
        ShadowmapFFPAdditive = 4,
        StencilModulative = 5,
        StencilAdditive = 6,
        ShadowmapMedium = 7, // Standard shadowmap technique using a single shadowmap texture for medium result.
    }

    /// <summary>
    /// Uniform is 0, the default for an unset field.
    /// </summary>
    public enum ShadowTextureCameraSetups
    {
        Uniform = 0,
        UniformFocused = 1,
        LiSPSM = 2
    }
}
