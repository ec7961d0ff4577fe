/*
 * Holds an RGBA color as four bytes and converts floating-point ColorValue colors into it by
 * scaling each channel by 255. It also adds colors channel by channel and packs them into a 32-bit
 * ARGB integer.
 */
using Engine.MathEx;

namespace EditorBase
{
	public struct ByteColor
	{
		byte red;
		byte green;
		byte blue;
		byte alpha;

		public ByteColor( byte red, byte green, byte blue, byte alpha )
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		/// <summary>
		/// Alpha defaults to 255, so a color built from three channels is fully opaque.
		/// </summary>
		public ByteColor( byte red, byte green, byte blue )
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = 255;
		}

		public byte Red
		{
			get { return red; }
		}

		public byte Green
		{
			get { return green; }
		}

		public byte Blue
		{
			get { return blue; }
		}

		public byte Alpha
		{
			get { return alpha; }
		}

		public static ByteColor FromColorValue( ColorValue color )
		{
			// Only this overload saturates the color before scaling; the byte casts then truncate,
			// so a channel of 0.5 gives 127.5 and becomes 127.
			color.Saturate();

			ByteColor result = new ByteColor();
			result.red = (byte)( color.Red * 255.0f );
			result.green = (byte)( color.Green * 255.0f );
			result.blue = (byte)( color.Blue * 255.0f );
			result.alpha = (byte)( color.Alpha * 255.0f );

			return result;
		}

		/// <summary>
		/// Channels are scaled exactly as given, with no saturation first.
		/// </summary>
		public static ByteColor FromColorValueWithoutSaturate( ColorValue color )
		{
			ByteColor result = new ByteColor();
			result.red = (byte)( color.Red * 255.0f );
			result.green = (byte)( color.Green * 255.0f );
			result.blue = (byte)( color.Blue * 255.0f );
			result.alpha = (byte)( color.Alpha * 255.0f );

			return result;
		}

		/// <summary>
		/// Sums each channel in int and caps it at 255, so 200 + 100 gives 255 rather than wrapping
		/// around.
		/// </summary>
		public static ByteColor operator +( ByteColor a, ByteColor b )
		{
			int red = a.red + b.red;
			int green = a.green + b.green;
			int blue = a.blue + b.blue;
			int alpha = a.alpha + b.alpha;

			if( red > 255 )
				red = 255;
			if( green > 255 )
				green = 255;
			if( blue > 255 )
				blue = 255;
			if( alpha > 255 )
				alpha = 255;

			byte newRed = (byte)red;
			byte newGreen = (byte)green;
			byte newBlue = (byte)blue;
			byte newAlpha = (byte)alpha;

			ByteColor result = new ByteColor( newRed, newGreen, newBlue, newAlpha );
			return result;
		}

		/// <summary>
		/// Alpha goes in the highest byte, then red, green and blue, so (1, 2, 3, 255) packs to
		/// 0xFF010203.
		/// </summary>
		public uint ToARGB()
		{
			uint result = (uint)alpha * 16777216 +
				(uint)red * 65536 +
				(uint)green * 256 +
				(uint)blue;
			return result;
		}
	}
}
