namespace Engine.Renderer
{
    /// <summary>
    /// Values run from 0 with no gaps (GF8 names the same family as GeForce_G80), and each brand
    /// opens with its _Unknown entry before its specific families, oldest first, so a family
    /// compares greater than the older ones of its brand.
    /// </summary>
    public enum GPUCodeNames
    {
        /// <summary>
        /// Unknown brand.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// GeForce gpu.
        /// </summary>
        GeForce_Unknown = 1,

        /// <summary>
        /// GeForce 256
        /// </summary>
        GeForce_NV10 = 2,

        /// <summary>
        /// GeForce3, GeForce4 Ti
        /// </summary>
        GeForce_NV20 = 3,

        /// <summary>
        /// GeForce FX
        /// </summary>
        GeForce_NV30 = 4,

        /// <summary>
        /// GeForce 6
        /// </summary>
        GeForce_NV40 = 5,

        /// <summary>
        /// GeForce 7 series
        /// </summary>
        GeForce_G70 = 6,

        /// <summary>
        /// GeForce 8 series
        /// </summary>
        GeForce_G80 = 7,

        /// <summary>
        /// GeForce 8 series
        /// </summary>
        GF8 = GeForce_G80,

        /// <summary>
        /// GeForce 9 series
        /// </summary>
        GF9 = 8,

        /// <summary>
        /// Radeon gpu.
        /// </summary>
        Radeon_Unknown = 9,

        /// <summary>
        /// Radeon 100 series (7000 class)
        /// </summary>
        Radeon_R100 = 10,

        /// <summary>
        /// Radeon 200 series (8500 class)
        /// </summary>
        Radeon_R200 = 11, 

        /// <summary>
        /// Radeon 300 series (9500/9700 class))
        /// </summary>
        Radeon_R300 = 12, 

        /// <summary>
        /// Radeon 400 series (X800 class)
        /// </summary>
        Radeon_R400 = 13,

        /// <summary>
        /// Radeon 500 series (X1000 class)
        /// </summary>
        Radeon_R500 = 14, 

        /// <summary>
        /// Radeon 600 series (HD 2000 class)
        /// </summary>
        Radeon_R600,

        /// <summary>
        /// Radeon HD 5000 series
        /// </summary>
        R800,

        /// <summary>
        /// Radeon HD 6000 series
        /// </summary>
        R900,
    }
}
