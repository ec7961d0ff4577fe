namespace Engine.Renderer
{
    /** Texture magnification / minification filters
        @deprecated Use FilterOptions instead as it extends beyond texture
                    filtering now.
     */
    public enum TextureFilterOptions
    {
        /// No filtering
        None,
        /// Bilinear filtering
        Bilinear,
        /// Trilinear filtering, interpolates between mips
        Trilinear,
        /// Anisotropic, uses anisotropy value to limit filtering from oblique angles,
        ///   interpolates between mips
        Anisotropic
    };
}
