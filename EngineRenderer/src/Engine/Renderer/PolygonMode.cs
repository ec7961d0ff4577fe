namespace Engine.Renderer
{
    /// <summary>
    /// Determines how to fill a polygon.
    /// </summary>
    public enum PolygonMode
    {
        /// <summary>
        /// Only the points of the polygon are rendered.
        /// </summary>
        Points = 1,

        /// <summary>
        /// Only the edges of the polygon are drawn.
        /// </summary>
        Wireframe = 2,

        /// <summary>
        /// The interior points of the polygon are filled in.
        /// </summary>
        Solid = 3
    }
}
