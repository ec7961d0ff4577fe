namespace Engine.Renderer
{
    /// <summary>
    /// Available fog modes.
    /// </summary>
    public enum FogMode
    {
        /// <summary>
        /// No fog.
        /// </summary>
        None = 0,

        /// <summary>
        /// Fog density increases  exponentially from the camera (fog = 1/e^(distance * density))
        /// </summary>
        Exp = 1,

        /// <summary>
        /// Fog density increases at the square of Exp, i.e. even quicker (fog = 1/e^(distance * density)^2)
        /// </summary>
        Exp2 = 2,

        /// <summary>
        /// Fog density increases linearly between the start and end distances.
        /// </summary>
        Linear = 3
    };
}
