namespace Engine.Renderer
{
    /// Filter types
    public enum FilterType
    {
        /// Used to specify the filter to use for minification
        Min,
        /// Used to specify the filter to use for magnification
        Mag,
        /// Used to specify the filter to use for determining the mipmap
        Mip
    };
    /// Filter options ( currently only for the Min filtering type )
    public enum FilterOptions
    {
        // Filtering disabled ( valid for min filter only )
        None,
        // Nearest pixel sampling
        Point,
        // Bilinear filtering
        Linear,
        /// Anisotropic filtering.  Might not be supported in hardware or disabled in
        /// the driver and if so falls back on a sensible default. 
        Anisotropic

    };
}
