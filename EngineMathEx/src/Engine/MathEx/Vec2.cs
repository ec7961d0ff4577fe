/*
 * Provides float and integer 2D vectors with component-wise arithmetic, exact equality and
 * hashing. Multiplying or dividing a Vec2 by another Vec2 works per component rather than as a dot
 * product. Vec2 text is two invariant-culture floats separated by a space, read back by Parse, and
 * Vec2i converts to Vec2 for float work.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A vector of two floats.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	[TypeConverter( typeof( MathTypeConverter<Vec2> ) )]
	public struct Vec2
	{
		internal float x, y;

		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }

		public static Vec2 operator +( Vec2 a, Vec2 b ) { return new Vec2( a.x + b.x, a.y + b.y ); }
		public static Vec2 operator -( Vec2 a, Vec2 b ) { return new Vec2( a.x - b.x, a.y - b.y ); }
		public static Vec2 operator -( Vec2 v ) { return new Vec2( -v.x, -v.y ); }
		/// <summary>
		/// Per-component product, for example (2,3) * (4,5) = (8,15).
		/// </summary>
		public static Vec2 operator *( Vec2 a, Vec2 b ) { return new Vec2( a.x * b.x, a.y * b.y ); }
		public static Vec2 operator *( Vec2 v, float s ) { return new Vec2( v.x * s, v.y * s ); }
		/// <summary>
		/// Float division, so a zero component in b yields infinity or NaN in that component
		/// instead of an exception.
		/// </summary>
		public static Vec2 operator /( Vec2 a, Vec2 b ) { return new Vec2( a.x / b.x, a.y / b.y ); }
		public static Vec2 operator /( Vec2 v, float s ) { return new Vec2( v.x / s, v.y / s ); }
		public static bool operator ==( Vec2 a, Vec2 b ) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=( Vec2 a, Vec2 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec2 && this == (Vec2)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public float Length()
		{
			return (float)Math.Sqrt( x * x + y * y );
		}

		public static Vec2 Parse( string text )
		{
			float[] v = MathTypeConverter<Vec2>.ParseFloats( text, 2 );
			return new Vec2( v[ 0 ], v[ 1 ] );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", x, y );
		}
	}

	/// <summary>
	/// A vector of two ints.
	/// </summary>
	public struct Vec2i
	{
		internal int x, y;

		public static readonly Vec2i Zero = new Vec2i( 0, 0 );

		public Vec2i( int x, int y )
		{
			this.x = x;
			this.y = y;
		}

		public int X { get { return x; } set { x = value; } }
		public int Y { get { return y; } set { y = value; } }

		public static Vec2i operator +( Vec2i a, Vec2i b ) { return new Vec2i( a.x + b.x, a.y + b.y ); }
		public static Vec2i operator -( Vec2i a, Vec2i b ) { return new Vec2i( a.x - b.x, a.y - b.y ); }
		public static Vec2i operator *( Vec2i v, int s ) { return new Vec2i( v.x * s, v.y * s ); }
		/// <summary>
		/// Integer division truncates toward zero, for example (-3,5) / 2 = (-1,2); s = 0 throws
		/// DivideByZeroException.
		/// </summary>
		public static Vec2i operator /( Vec2i v, int s ) { return new Vec2i( v.x / s, v.y / s ); }
		public static bool operator ==( Vec2i a, Vec2i b ) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=( Vec2i a, Vec2i b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec2i && this == (Vec2i)obj;
		}

		public override int GetHashCode()
		{
			// Shifting y by 16 bits keeps (1,0) and (0,1) from hashing alike.
			return x ^ ( y << 16 );
		}

		public Vec2 ToVec2()
		{
			return new Vec2( x, y );
		}
	}
}
