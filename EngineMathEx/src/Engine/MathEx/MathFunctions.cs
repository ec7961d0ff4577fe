using System;
using System.Drawing.Design;

namespace Engine.MathEx
{
	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;

		public static float Sin( float angle ) { return (float)Math.Sin( angle ); }
		public static float Cos( float angle ) { return (float)Math.Cos( angle ); }
		public static float ATan( float y, float x ) { return (float)Math.Atan2( y, x ); }
		public static float Sqrt( float value ) { return (float)Math.Sqrt( value ); }
		public static float DegToRad( float degrees ) { return degrees * ( PI / 180.0f ); }
		public static float RadToDeg( float radians ) { return radians * ( 180.0f / PI ); }

		/// <summary>
		/// Brings an angle in radians into 0..2*PI.
		/// </summary>
		public static float RadiansNormalize360( float angle )
		{
			angle %= PI * 2;
			return angle < 0 ? angle + PI * 2 : angle;
		}
	}

	public static class MathUtils
	{
		/// <summary>
		/// The point of the infinite line through a and b that is nearest to point.
		/// </summary>
		public static Vec2 ProjectPointToLine( Vec2 a, Vec2 b, Vec2 point )
		{
			Vec2 dir = b - a;
			Vec2 d = point - a;
			return a + dir * ( ( d.x * dir.x + d.y * dir.y ) / ( dir.x * dir.x + dir.y * dir.y ) );
		}

		public static Vec3 ProjectPointToLine( Vec3 a, Vec3 b, Vec3 point )
		{
			Vec3 dir = b - a;
			return a + dir * ( Vec3.Dot( point - a, dir ) / dir.LengthSqr() );
		}

		/// <summary>
		/// Ray and triangle (either winding); the hit must lie within the ray's length (0..1 of direction).
		/// </summary>
		public static bool IntersectTriangleRay( Vec3 p0, Vec3 p1, Vec3 p2, Ray ray, out Vec3 result )
		{
			result = Vec3.Zero;
			Vec3 e1 = p1 - p0, e2 = p2 - p0;
			Vec3 p = Vec3.Cross( ray.direction, e2 );
			float det = Vec3.Dot( e1, p );
			if( det == 0 )
				return false;
			float inv = 1.0f / det;
			Vec3 s = ray.origin - p0;
			float u = Vec3.Dot( s, p ) * inv;
			if( u < 0 || u > 1 )
				return false;
			Vec3 q = Vec3.Cross( s, e1 );
			float v = Vec3.Dot( ray.direction, q ) * inv;
			if( v < 0 || u + v > 1 )
				return false;
			float t = Vec3.Dot( e2, q ) * inv;
			if( t < 0 || t > 1 )
				return false;
			result = ray.GetPointOnRay( t );
			return true;
		}

		/// <summary>
		/// Clips the segment start-end against the rectangle border and returns how many times it
		/// crosses it (0, 1 or 2); the crossings are given in order from start.
		/// </summary>
		public static int IntersectRectangleLine( Rect rect, Vec2 start, Vec2 end, out Vec2 point1, out Vec2 point2 )
		{
			point1 = point2 = Vec2.Zero;
			Vec2 d = end - start;
			float t0 = 0, t1 = 1;
			if( !ClipEdge( -d.x, start.x - rect.Left, ref t0, ref t1 ) || !ClipEdge( d.x, rect.Right - start.x, ref t0, ref t1 ) ||
				!ClipEdge( -d.y, start.y - rect.Top, ref t0, ref t1 ) || !ClipEdge( d.y, rect.Bottom - start.y, ref t0, ref t1 ) )
				return 0;
			int count = 0;
			if( t0 > 0 )
			{
				point1 = start + d * t0;
				count++;
			}
			if( t1 < 1 )
			{
				if( count == 0 )
					point1 = start + d * t1;
				else
					point2 = start + d * t1;
				count++;
			}
			return count;
		}

		// Liang-Barsky step for the edge p*t <= q.
		static bool ClipEdge( float p, float q, ref float t0, ref float t1 )
		{
			if( p == 0 )
				return q >= 0;
			float t = q / p;
			if( p < 0 )
			{
				if( t > t1 ) return false;
				if( t > t0 ) t0 = t;
			}
			else
			{
				if( t < t0 ) return false;
				if( t < t1 ) t1 = t;
			}
			return true;
		}
	}

	/// <summary>
	/// Property grid editors named in [Editor] attributes; they keep the grid's default text editing.
	/// </summary>
	public class SingleValueEditor : UITypeEditor { }
	public class RangeValueEditor : UITypeEditor { }
	public class Vec2ValueEditor : UITypeEditor { }
}
