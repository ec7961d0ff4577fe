using System;

namespace Engine.Renderer
{
    /// <summary>
    /// Buffer types for frame buffer.
    /// </summary>
    [Flags]
    public enum FrameBufferType
    {
        /// <summary>
        /// Bits combine: Color | Depth is 3, and all three together are 7.
        /// </summary>
        Color = 1,

        Depth = 2,

        Stencil = 4
    }
}
