namespace Engine.Renderer
{
    /// <summary>
    /// Declaration order differs from numbering: Short1 to Short4 are 5 to 8, UByte4 is 9,
    /// ColorARGB 10 and ColorABGR 11.
    /// </summary>
    public enum VertexElementType
    {
        // specialized
        Float1 = 0,
        Float2 = 1,
        Float3 = 2,
        Float4 = 3,
        // alias to more specific colour type - use the current rendersystem's colour packing
        Color = 4,
        ColorARGB = 10,
        ColorABGR = 11,
        // ubyte4
        UByte4 = 9,
        // specialized short
        Short1 = 5,
        Short2 = 6,
        Short3 = 7,
        Short4 = 8,
    }
}
