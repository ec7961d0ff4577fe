/*
 * Stores four floats with an index accessor, exact equality, hashing and text conversion. Parse
 * reads the four space-separated values in the x y z w order that ToString writes with invariant
 * culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A vector of four floats.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	[TypeConverter( typeof( MathTypeConverter<Vec4> ) )]
	public struct Vec4
	{
		internal float x, y, z, w;

		public Vec4( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Z { get { return z; } set { z = value; } }
		public float W { get { return w; } set { w = value; } }

		public float this[ int index ]
		{
			// Index 0 through 3 maps to x, y, z and w; any other index throws on read or write.
			get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : index == 3 ? w : throw new ArgumentOutOfRangeException( "index" ); }
			set
			{
				if( index == 0 ) x = value;
				else if( index == 1 ) y = value;
				else if( index == 2 ) z = value;
				else if( index == 3 ) w = value;
				else throw new ArgumentOutOfRangeException( "index" );
			}
		}

		public static bool operator ==( Vec4 a, Vec4 b ) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
		public static bool operator !=( Vec4 a, Vec4 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec4 && this == (Vec4)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode();
		}

		public static Vec4 Parse( string text )
		{
			float[] v = MathTypeConverter<Vec4>.ParseFloats( text, 4 );
			return new Vec4( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", x, y, z, w );
		}
	}
}
