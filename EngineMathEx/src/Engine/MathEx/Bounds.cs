/*
 * Axis-aligned boxes in float and integer form, used to grow a box around points, test it against
 * a plane and list its corners. A float Bounds normally starts from Cleared and widens with Add,
 * and GetPlaneSide and ToPoints read its current min and max. Boundsi only stores, measures and
 * compares integer boxes. Equality on both is exact, component by component.
 */
using System;

namespace Engine.MathEx
{
	/// <summary>
	/// Axis-aligned bounds. min &gt; max on any axis marks empty (cleared) bounds.
	/// </summary>
	public struct Bounds
	{
		internal Vec3 min, max;

		/// <summary>
		/// Min starts far above and max far below usual coordinates, so the first Add sets both to
		/// that point: adding (2,3,4) gives min = max = (2,3,4).
		/// </summary>
		public static readonly Bounds Cleared = new Bounds( new Vec3( 1e30f, 1e30f, 1e30f ), new Vec3( -1e30f, -1e30f, -1e30f ) );

		public Bounds( Vec3 point )
		{
			min = point;
			max = point;
		}

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			min = minimum;
			max = maximum;
		}

		public Vec3 Minimum { get { return min; } set { min = value; } }
		public Vec3 Maximum { get { return max; } set { max = value; } }

		public bool IsCleared()
		{
			// Only X is tested, which is enough for Cleared and for boxes grown from it by Add,
			// since the first point fixes all three axes at once.
			return min.x > max.x;
		}

		public void GetCenter( out Vec3 result )
		{
			result = new Vec3( ( min.x + max.x ) * .5f, ( min.y + max.y ) * .5f, ( min.z + max.z ) * .5f );
		}

		public Vec3 GetCenter()
		{
			Vec3 result;
			GetCenter( out result );
			return result;
		}

		/// <summary>
		/// Grows the bounds to hold the point.
		/// </summary>
		public void Add( ref Vec3 v )
		{
			if( v.x < min.x ) min.x = v.x;
			if( v.y < min.y ) min.y = v.y;
			if( v.z < min.z ) min.z = v.z;
			if( v.x > max.x ) max.x = v.x;
			if( v.y > max.y ) max.y = v.y;
			if( v.z > max.z ) max.z = v.z;
		}

		public void Add( Vec3 v )
		{
			Add( ref v );
		}

		public Plane.Side GetPlaneSide( Plane plane )
		{
			Vec3 center;
			GetCenter( out center );
			Vec3 normal = plane.Normal;
			// r is half the box's extent measured along the normal. For box (0,0,0)-(2,2,2) and
			// the plane z = 5 with normal (0,0,1), the center is (1,1,1), r = 1 and sigma = -4, so
			// sigma + r = -3 and the result is Negative.
			float r = Math.Abs( ( max.x - center.x ) * normal.x ) + Math.Abs( ( max.y - center.y ) * normal.y ) +
				Math.Abs( ( max.z - center.z ) * normal.z );
			float sigma = plane.GetDistance( center );
			if( sigma - r > 0 )
				return Plane.Side.Positive;
			if( sigma + r < 0 )
				return Plane.Side.Negative;
			// The box touches or straddles the plane.
			return Plane.Side.No;
		}

		/// <summary>
		/// The 8 corners: 0-3 at min.Z and 4-7 at max.Z, each going (min,min), (max,min), (max,max), (min,max) in X/Y.
		/// </summary>
		public void ToPoints( ref Vec3[] points )
		{
			// An array of at least 8 is reused, and only its first 8 entries are written.
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			for( int n = 0; n < 8; n++ )
			{
				// n&3 of 0, 1, 2, 3 gives X/Y as (min,min), (max,min), (max,max), (min,max); bit 2
				// picks max.Z for corners 4-7.
				bool maxX = ( n & 3 ) == 1 || ( n & 3 ) == 2;
				points[ n ] = new Vec3( maxX ? max.x : min.x, ( n & 2 ) != 0 ? max.y : min.y, ( n & 4 ) != 0 ? max.z : min.z );
			}
		}

		public static Bounds operator +( Vec3 v, Bounds b ) { return new Bounds( b.min + v, b.max + v ); }
		public static bool operator ==( Bounds a, Bounds b ) { return a.min == b.min && a.max == b.max; }
		public static bool operator !=( Bounds a, Bounds b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Bounds && this == (Bounds)obj;
		}

		public override int GetHashCode()
		{
			return min.GetHashCode() ^ max.GetHashCode();
		}
	}

	/// <summary>
	/// Integer bounds; the maximum is exclusive, so a single cell has size (1,1,1).
	/// </summary>
	public struct Boundsi
	{
		Vec3i min, max;

		public Boundsi( Vec3i minimum, Vec3i maximum )
		{
			min = minimum;
			max = maximum;
		}

		public Vec3i Minimum { get { return min; } set { min = value; } }
		public Vec3i Maximum { get { return max; } set { max = value; } }

		public Vec3i GetSize()
		{
			return max - min;
		}

		public bool IsContainsBounds( Boundsi b )
		{
			// Inclusive on every side, so a box contains itself and any equal box.
			return b.min.x >= min.x && b.min.y >= min.y && b.min.z >= min.z &&
				b.max.x <= max.x && b.max.y <= max.y && b.max.z <= max.z;
		}

		public static bool operator ==( Boundsi a, Boundsi b ) { return a.min == b.min && a.max == b.max; }
		public static bool operator !=( Boundsi a, Boundsi b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Boundsi && this == (Boundsi)obj;
		}

		public override int GetHashCode()
		{
			return min.GetHashCode() ^ max.GetHashCode();
		}
	}
}
