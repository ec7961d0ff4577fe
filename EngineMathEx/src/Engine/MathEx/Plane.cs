using System;

namespace Engine.MathEx
{
	/// <summary>
	/// The plane A*x + B*y + C*z + D = 0. Normal (A,B,C) points to the positive side.
	/// </summary>
	public struct Plane
	{
		public enum Side
		{
			Positive,
			Negative,
			No
		}

		internal float a, b, c, d;

		public Plane( float a, float b, float c, float d )
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		/// <summary>
		/// The plane of the points p with dot(normal, p) = distance.
		/// </summary>
		public Plane( Vec3 normal, float distance )
		{
			a = normal.x;
			b = normal.y;
			c = normal.z;
			d = -distance;
		}

		public Vec3 Normal
		{
			get { return new Vec3( a, b, c ); }
			set { a = value.x; b = value.y; c = value.z; }
		}

		/// <summary>
		/// The normal is normalize((p1 - p0) x (p2 - p0)).
		/// </summary>
		public static Plane FromPoints( Vec3 point0, Vec3 point1, Vec3 point2 )
		{
			return FromVectors( point1 - point0, point2 - point0, point0 );
		}

		/// <summary>
		/// The plane through point spanned by dir1 and dir2; the normal is normalize(dir1 x dir2).
		/// </summary>
		public static Plane FromVectors( Vec3 dir1, Vec3 dir2, Vec3 point )
		{
			Vec3 normal = Vec3.Cross( dir1, dir2 );
			normal.Normalize();
			return new Plane( normal, Vec3.Dot( ref normal, ref point ) );
		}

		public void GetDistance( ref Vec3 point, out float result )
		{
			result = a * point.x + b * point.y + c * point.z + d;
		}

		/// <summary>
		/// Signed distance (for a unit normal); positive on the normal side.
		/// </summary>
		public float GetDistance( Vec3 point )
		{
			return a * point.x + b * point.y + c * point.z + d;
		}

		public Side GetSide( Vec3 point )
		{
			float distance = GetDistance( point );
			return distance > 0 ? Side.Positive : distance < 0 ? Side.Negative : Side.No;
		}

		/// <summary>
		/// True when the segment start-end crosses the plane; the crossing is start * (1 - scale) + end * scale.
		/// </summary>
		public bool LineIntersection( Vec3 start, Vec3 end, out float scale )
		{
			float d1 = GetDistance( start );
			float d2 = GetDistance( end );
			scale = 0;
			if( ( d1 > 0 && d2 < 0 ) || ( d1 < 0 && d2 > 0 ) )
			{
				scale = d1 / ( d1 - d2 );
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the ray meets the plane at origin + direction * scale with scale &gt;= 0.
		/// </summary>
		public bool RayIntersection( Ray ray, out float scale )
		{
			float denominator = a * ray.direction.x + b * ray.direction.y + c * ray.direction.z;
			scale = 0;
			if( denominator == 0 )
				return false;
			scale = -GetDistance( ray.origin ) / denominator;
			return scale >= 0;
		}

		public static bool operator ==( Plane p1, Plane p2 ) { return p1.a == p2.a && p1.b == p2.b && p1.c == p2.c && p1.d == p2.d; }
		public static bool operator !=( Plane p1, Plane p2 ) { return !( p1 == p2 ); }

		public override bool Equals( object obj )
		{
			return obj is Plane && this == (Plane)obj;
		}

		public override int GetHashCode()
		{
			return a.GetHashCode() ^ b.GetHashCode() ^ c.GetHashCode() ^ d.GetHashCode();
		}
	}

	/// <summary>
	/// A ray from origin along direction; the direction's length is the ray's length.
	/// </summary>
	public struct Ray
	{
		internal Vec3 origin, direction;

		public Ray( Vec3 origin, Vec3 direction )
		{
			this.origin = origin;
			this.direction = direction;
		}

		public Vec3 Origin { get { return origin; } set { origin = value; } }
		public Vec3 Direction { get { return direction; } set { direction = value; } }

		public Vec3 GetPointOnRay( float scale )
		{
			return origin + direction * scale;
		}
	}

	public struct Sphere
	{
		Vec3 origin;
		float radius;

		public Sphere( Vec3 origin, float radius )
		{
			this.origin = origin;
			this.radius = radius;
		}

		public Vec3 Origin { get { return origin; } set { origin = value; } }
		public float Radius { get { return radius; } set { radius = value; } }

		public Bounds ToBounds()
		{
			Vec3 r = new Vec3( radius, radius, radius );
			return new Bounds( origin - r, origin + r );
		}
	}

	/// <summary>
	/// A direction on the unit sphere by horizontal and vertical angles in radians.
	/// </summary>
	[System.ComponentModel.TypeConverter( typeof( MathTypeConverter<SphereDir> ) )]
	public struct SphereDir
	{
		float horizontal, vertical;

		public SphereDir( float horizontal, float vertical )
		{
			this.horizontal = horizontal;
			this.vertical = vertical;
		}

		public float Horizontal { get { return horizontal; } set { horizontal = value; } }
		public float Vertical { get { return vertical; } set { vertical = value; } }

		public static SphereDir Parse( string text )
		{
			float[] v = MathTypeConverter<SphereDir>.ParseFloats( text, 2 );
			return new SphereDir( v[ 0 ], v[ 1 ] );
		}
	}
}
