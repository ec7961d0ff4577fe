/*
 * A value type for a display mode whose equality compares size and colour depth together, which
 * lets GenerateVideoModes drop modes that differ only in refresh rate.
 */
using Engine.MathEx;

namespace Engine.Platform
{
	/// <summary>
	/// A display mode: its size in pixels and colour depth in bits.
	/// </summary>
	public struct VideoMode
	{
		Vec2i size;
		int colorDepth;

		public VideoMode( Vec2i size, int colorDepth )
		{
			this.size = size;
			this.colorDepth = colorDepth;
		}

		public Vec2i Size
		{
			get { return size; }
		}

		public int ColorDepth
		{
			get { return colorDepth; }
		}

		public static bool operator ==( VideoMode v1, VideoMode v2 )
		{
			return v1.size == v2.size && v1.colorDepth == v2.colorDepth;
		}

		public static bool operator !=( VideoMode v1, VideoMode v2 )
		{
			return !( v1 == v2 );
		}

		public override bool Equals( object obj )
		{
			return obj is VideoMode && this == (VideoMode)obj;
		}

		public override int GetHashCode()
		{
			// Equal values give equal hashes.
			return size.GetHashCode() ^ colorDepth;
		}

		public override string ToString()
		{
			// A 1024 by 768 mode of depth 32 prints as 1024x768 32bit.
			return string.Format( "{0}x{1} {2}bit", size.X, size.Y, colorDepth );
		}
	}
}
