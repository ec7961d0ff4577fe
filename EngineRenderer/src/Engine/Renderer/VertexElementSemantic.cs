namespace Engine.Renderer
{
    /// <summary>
    /// Values start at 1 with no zero member, so default(VertexElementSemantic) is not a named
    /// semantic. Numbers run without gaps up to Tangent at 9.
    /// </summary>
    public enum VertexElementSemantic
    {
        // a single point in space (float[3])
        Position = 1,
        // a single vertex blending weight (float[1], deprecated - see BlendWeights)
        BlendWeights = 2,
        // a set of bone/vertex pair indexes corresponding to blending weights (unsigned short[]).
        BlendIndices = 3,
        // a normal, probably not unit length (float[3])
        Normal = 4,
        // vertex colour, encorganised as next available VertexElementType.Color
        Diffuse = 5,
        // vertex colour, encrganised as next available VertexElementType.Color
        Specular = 6,
        // texture coordinates (float[1..4])
        TextureCoordinates = 7,
        // binormal (Y axis if normal is Z) (float[3])
        Binormal = 8,
        // tangent (X axis if normal is Z) (float[3])
        Tangent = 9
    }
}
