/*
 * Provides float and integer 3D vectors: Vec3 has component-wise operators, dot and right-handed
 * cross products, length and in-place normalization, exact and tolerance-based equality, and text
 * conversion. The ref/out overloads compute the same results as the operators while passing the
 * operands by reference. Quat's rotation operator is built from Cross and the Vec3 operators, and
 * Vec3i converts to Vec3 for float work.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A row vector of three floats, laid out as exactly three sequential floats.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	[TypeConverter( typeof( MathTypeConverter<Vec3> ) )]
	public struct Vec3
	{
		internal float x, y, z;

		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );
		public static readonly Vec3 XAxis = new Vec3( 1, 0, 0 );
		public static readonly Vec3 YAxis = new Vec3( 0, 1, 0 );
		public static readonly Vec3 ZAxis = new Vec3( 0, 0, 1 );

		public Vec3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Z { get { return z; } set { z = value; } }

		public float this[ int index ]
		{
			// Index 0 is x, 1 is y and 2 is z; any other index throws on read or write.
			get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new ArgumentOutOfRangeException( "index" ); }
			set
			{
				if( index == 0 ) x = value;
				else if( index == 1 ) y = value;
				else if( index == 2 ) z = value;
				else throw new ArgumentOutOfRangeException( "index" );
			}
		}

		/// <summary>
		/// Operands are passed by reference, so no copies of them are made, and the sum is written
		/// through result.
		/// </summary>
		public static void Add( ref Vec3 a, ref Vec3 b, out Vec3 result )
		{
			result = new Vec3( a.x + b.x, a.y + b.y, a.z + b.z );
		}

		public static void Subtract( ref Vec3 a, ref Vec3 b, out Vec3 result )
		{
			result = new Vec3( a.x - b.x, a.y - b.y, a.z - b.z );
		}

		public static void Multiply( float s, ref Vec3 v, out Vec3 result )
		{
			result = new Vec3( v.x * s, v.y * s, v.z * s );
		}

		/// <summary>
		/// Same result as the scalar-first overload; both orders exist so callers can write either.
		/// </summary>
		public static void Multiply( ref Vec3 v, float s, out Vec3 result )
		{
			result = new Vec3( v.x * s, v.y * s, v.z * s );
		}

		public static float Dot( ref Vec3 a, ref Vec3 b )
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static float Dot( Vec3 a, Vec3 b )
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vec3 Cross( Vec3 a, Vec3 b )
		{
			// Right-handed: XAxis × YAxis gives (0*0−0*1, 0*0−1*0, 1*1−0*0) = ZAxis.
			return new Vec3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}

		public static Vec3 operator +( Vec3 a, Vec3 b ) { return new Vec3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vec3 operator -( Vec3 a, Vec3 b ) { return new Vec3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vec3 operator -( Vec3 v ) { return new Vec3( -v.x, -v.y, -v.z ); }
		/// <summary>
		/// Per-component product, not a dot or cross product.
		/// </summary>
		public static Vec3 operator *( Vec3 a, Vec3 b ) { return new Vec3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static Vec3 operator *( Vec3 v, float s ) { return new Vec3( v.x * s, v.y * s, v.z * s ); }
		public static Vec3 operator *( float s, Vec3 v ) { return new Vec3( v.x * s, v.y * s, v.z * s ); }
		public static Vec3 operator /( Vec3 a, Vec3 b ) { return new Vec3( a.x / b.x, a.y / b.y, a.z / b.z ); }
		public static Vec3 operator /( Vec3 v, float s ) { return new Vec3( v.x / s, v.y / s, v.z / s ); }
		public static bool operator ==( Vec3 a, Vec3 b ) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=( Vec3 a, Vec3 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec3 && this == (Vec3)obj;
		}

		/// <summary>
		/// Tolerance is checked per axis and inclusively, not by Euclidean distance. For example
		/// (0,0,0) and (0.1,0.1,0.1) are equal with epsilon 0.1, although their distance is about
		/// 0.17.
		/// </summary>
		public bool Equals( ref Vec3 v, float epsilon )
		{
			return Math.Abs( x - v.x ) <= epsilon && Math.Abs( y - v.y ) <= epsilon && Math.Abs( z - v.z ) <= epsilon;
		}

		public bool Equals( Vec3 v, float epsilon )
		{
			return Equals( ref v, epsilon );
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		}

		public float LengthSqr()
		{
			// Skips the square root, for comparing lengths without computing them.
			return x * x + y * y + z * z;
		}

		public float Length()
		{
			return (float)Math.Sqrt( x * x + y * y + z * z );
		}

		/// <summary>
		/// Makes this vector unit length in place and returns its former length.
		/// </summary>
		public float Normalize()
		{
			// Example: (3,0,4) has length 5 and becomes (0.6,0,0.8), and 5 is returned. A zero
			// vector is left unchanged and 0 is returned.
			float length = Length();
			if( length != 0 )
			{
				float inv = 1.0f / length;
				x *= inv;
				y *= inv;
				z *= inv;
			}
			return length;
		}

		public Vec2 ToVec2()
		{
			// Drops z.
			return new Vec2( x, y );
		}

		public static Vec3 Parse( string text )
		{
			// Reads x y z in the order ToString writes.
			float[] v = MathTypeConverter<Vec3>.ParseFloats( text, 3 );
			return new Vec3( v[ 0 ], v[ 1 ], v[ 2 ] );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2}", x, y, z );
		}
	}

	/// <summary>
	/// A vector of three ints.
	/// </summary>
	public struct Vec3i
	{
		internal int x, y, z;

		public Vec3i( int x, int y, int z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public int X { get { return x; } set { x = value; } }
		public int Y { get { return y; } set { y = value; } }
		public int Z { get { return z; } set { z = value; } }

		public static Vec3i operator +( Vec3i a, Vec3i b ) { return new Vec3i( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vec3i operator -( Vec3i a, Vec3i b ) { return new Vec3i( a.x - b.x, a.y - b.y, a.z - b.z ); }
		/// <summary>
		/// Integer division per component, truncating toward zero; s = 0 throws
		/// DivideByZeroException.
		/// </summary>
		public static Vec3i operator /( Vec3i v, int s ) { return new Vec3i( v.x / s, v.y / s, v.z / s ); }
		public static bool operator ==( Vec3i a, Vec3i b ) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=( Vec3i a, Vec3i b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec3i && this == (Vec3i)obj;
		}

		public override int GetHashCode()
		{
			// Each component is shifted by a different amount so that permutations such as (1,2,3)
			// and (3,2,1) usually hash apart.
			return x ^ ( y << 10 ) ^ ( z << 20 );
		}

		public Vec3 ToVec3()
		{
			return new Vec3( x, y, z );
		}
	}
}
