/*
 * Capability values, each a distinct power-of-two bit, so several can be OR-ed together and tested
 * with a mask; without a [Flags] attribute, ToString shows a combined value as a number.
 */
namespace Engine.Renderer
{
    public enum Capabilities
    {
        Blending = 4,

        AutoMipmap = 2,

        Anisotropy = 8,

        Dot3 = 16,

        CubeMapping = 32,

        HardwareStencil = 64,

        VBO = 128,

        TextureCompression = 2048,

        TextureCompressionDXT = 4096,

        TextureCompressionVTC = 8192,

        ScissorTest = 16384,

        TwoSidedStencil = 32768,

        StencilWrap = 65536,

        HardwareOcclusion = 131072,

        UserClipPlanes = 262144,

        VertexFormatUByte4 = 524288,

        InfiniteFarPlane = 1048576,

        HardwareRenderToTexture = 2097152,

        TextureFloat = 4194304,

        NonPowerOf2Textures = 8388608,

        Texture3D = 16777216,

        PointSprites = 33554432,

        PointExtendedParameters = 67108864,

        /// <summary>
        /// VertexProgram 512 and FragmentProgram 1024 fill the bits between VBO and
        /// TextureCompression, though they are listed last.
        /// </summary>
        VertexProgram = 512,

        FragmentProgram = 1024,
    }
}
