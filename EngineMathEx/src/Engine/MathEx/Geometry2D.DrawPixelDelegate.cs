namespace Engine.MathEx
{
	public static partial class Geometry2D
	{
		/// <summary>
		/// Called by DrawLine for each pixel of the line.
		/// </summary>
		public delegate void DrawPixelDelegate( Vec2i point );
	}
}
