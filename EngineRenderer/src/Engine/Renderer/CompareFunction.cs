using System;

namespace Engine.Renderer
{
    /// <summary>
    /// Comparison functions used for the depth/stencil buffer operations and 
    /// others. 
    /// </summary>
    public enum CompareFunction
    {
        /// <summary>Don't draw anything. </summary>
        AlwaysFail = 0,

        /// <summary>Pass the pixel always.Opposite of AlwaysFail. Always draw. </summary>
        AlwaysPass = 1,

        /// <summary>Less comparision. Pass, if the new z-value is less than the old one.
        /// Opposite with GreaterEqual. Write with Less equailty</summary>
        Less = 2,

        /// <summary>Same with the old z-value.</summary>
        LessEqual = 3,

        /// <summary>Equality, pass only if the new value is the same. </summary>
        Equal = 4,

        /// <summary>Inequality, pass the pixel only if it is not the same. </summary>
        NotEqual = 5,

        /// <summary>Greater equal comparison. Pass if the new z-value is bigger or
        /// the same with the old z-value. Opposite of Less. Write with Greater Equality. </summary>
        GreaterEqual = 6,

        /// <summary>Greater comparison, pass the new z-value only if it is bigger
        /// than the old z-value only. Opposite of LessEqual.</summary>
        Greater = 7

    }
}
