/*
 * An RGBA colour of four floats that a property grid edits as text: the TypeConverter attribute
 * sends strings to Parse, and ToString writes the four channels back in the same space-separated
 * form. Channels are not limited on their own; Saturate and Clamp pull them into a range only when
 * called.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// A colour of four floats, normally 0..1.
	/// </summary>
	[TypeConverter( typeof( MathTypeConverter<ColorValue> ) )]
	public struct ColorValue
	{
		float red, green, blue, alpha;

		public ColorValue( float red, float green, float blue, float alpha )
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		/// <summary>
		/// An opaque colour.
		/// </summary>
		public ColorValue( float red, float green, float blue )
			: this( red, green, blue, 1 )
		{
		}

		public float Red { get { return red; } set { red = value; } }
		public float Green { get { return green; } set { green = value; } }
		public float Blue { get { return blue; } set { blue = value; } }
		public float Alpha { get { return alpha; } set { alpha = value; } }

		/// <summary>
		/// Clamps each channel to 0..1 in place.
		/// </summary>
		public void Saturate()
		{
			Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
		}

		/// <summary>
		/// Clamps each channel between the channels of min and max in place.
		/// </summary>
		public void Clamp( ColorValue min, ColorValue max )
		{
			// Max is applied before Min, so when a min channel exceeds the max channel the max
			// wins: red 0.5 with min 0.8 and max 0.2 gives 0.2.
			red = Math.Min( Math.Max( red, min.red ), max.red );
			green = Math.Min( Math.Max( green, min.green ), max.green );
			blue = Math.Min( Math.Max( blue, min.blue ), max.blue );
			alpha = Math.Min( Math.Max( alpha, min.alpha ), max.alpha );
		}

		public static ColorValue operator *( ColorValue a, ColorValue b )
		{
			return new ColorValue( a.red * b.red, a.green * b.green, a.blue * b.blue, a.alpha * b.alpha );
		}

		public static bool operator ==( ColorValue a, ColorValue b ) { return a.red == b.red && a.green == b.green && a.blue == b.blue && a.alpha == b.alpha; }
		public static bool operator !=( ColorValue a, ColorValue b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is ColorValue && this == (ColorValue)obj;
		}

		public override int GetHashCode()
		{
			return red.GetHashCode() ^ green.GetHashCode() ^ blue.GetHashCode() ^ alpha.GetHashCode();
		}

		/// <summary>
		/// Reads "r g b" (opaque) or "r g b a".
		/// </summary>
		public static ColorValue Parse( string text )
		{
			// Exactly three words means opaque RGB; any other count asks ParseFloats for four, so
			// "1 2" or "1 2 3 4 5" throws FormatException, while "1 0.5 0" gives alpha 1.
			bool rgb = text.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries ).Length == 3;
			float[] v = MathTypeConverter<ColorValue>.ParseFloats( text, rgb ? 3 : 4 );
			return new ColorValue( v[ 0 ], v[ 1 ], v[ 2 ], rgb ? 1 : v[ 3 ] );
		}

		public override string ToString()
		{
			// Invariant culture keeps '.' as the decimal point to match ParseFloats, and all four
			// channels are written so alpha survives a round trip through Parse.
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", red, green, blue, alpha );
		}
	}
}
