/*
 * Holds axis-aligned float rectangles as four edges with top as the smaller y, an integer
 * counterpart, and a float interval. Rect is built from edges, corner points or a single point,
 * grown by Add, enlarged or shrunk by Expand, moved by adding a Vec2, and tested for containment
 * and overlap with inclusive edges. IsCleared reports a rectangle whose left edge lies past its
 * right. Range and the rectangles compare and hash exactly per field, and Range round-trips
 * through two invariant-culture floats.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// A rectangle by its edges; left &gt; right marks a cleared rectangle.
	/// </summary>
	public struct Rect
	{
		/// <summary>
		/// Minimum is (left, top) and Maximum is (right, bottom); no setter keeps left ≤ right or
		/// top ≤ bottom.
		/// </summary>
		float left, top, right, bottom;

		public Rect( float left, float top, float right, float bottom )
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public Rect( Vec2 minimum, Vec2 maximum )
			: this( minimum.x, minimum.y, maximum.x, maximum.y )
		{
		}

		/// <summary>
		/// Gives a zero-size rectangle on the point; later Add calls widen it to enclose more
		/// points.
		/// </summary>
		public Rect( Vec2 point )
			: this( point, point )
		{
		}

		public float Left { get { return left; } set { left = value; } }
		public float Top { get { return top; } set { top = value; } }
		public float Right { get { return right; } set { right = value; } }
		public float Bottom { get { return bottom; } set { bottom = value; } }

		/// <summary>
		/// Minimum and LeftTop read and write the same two fields, and Maximum and RightBottom do
		/// too. Each corner setter moves only its own two edges, so it resizes the rectangle rather
		/// than translating it.
		/// </summary>
		public Vec2 Minimum { get { return new Vec2( left, top ); } set { left = value.x; top = value.y; } }
		public Vec2 Maximum { get { return new Vec2( right, bottom ); } set { right = value.x; bottom = value.y; } }
		public Vec2 LeftTop { get { return new Vec2( left, top ); } set { left = value.x; top = value.y; } }
		public Vec2 RightTop { get { return new Vec2( right, top ); } set { right = value.x; top = value.y; } }
		public Vec2 LeftBottom { get { return new Vec2( left, bottom ); } set { left = value.x; bottom = value.y; } }
		public Vec2 RightBottom { get { return new Vec2( right, bottom ); } set { right = value.x; bottom = value.y; } }
		/// <summary>
		/// Example: (2,3,5,7) has size (3,4); the result is negative on an axis whose edges are
		/// reversed.
		/// </summary>
		public Vec2 Size { get { return new Vec2( right - left, bottom - top ); } }

		public bool IsCleared()
		{
			// Only the x edges are checked, so top > bottom alone does not count as cleared.
			return left > right;
		}

		public bool IsContainsPoint( Vec2 point )
		{
			// Edges are inclusive; in (0,0,10,10) the point (10,5) is contained.
			return point.x >= left && point.x <= right && point.y >= top && point.y <= bottom;
		}

		public bool IsIntersectsRect( Rect r )
		{
			// Touching counts as overlap: (0,0,1,1) and (1,0,2,1) share the line x = 1 and return
			// true.
			return r.right >= left && r.left <= right && r.bottom >= top && r.top <= bottom;
		}

		/// <summary>
		/// Grows the rectangle to hold the point.
		/// </summary>
		public void Add( Vec2 point )
		{
			// Each edge moves only when the point lies beyond it, so a point already inside
			// changes nothing.
			if( point.x < left ) left = point.x;
			if( point.y < top ) top = point.y;
			if( point.x > right ) right = point.x;
			if( point.y > bottom ) bottom = point.y;
		}

		/// <summary>
		/// Moves each side outwards by d.
		/// </summary>
		public void Expand( Vec2 d )
		{
			// A negative d shrinks the rectangle. For example (0,0,4,4) with d = (-3,0) gives left
			// 3 and right 1, which IsCleared then reports.
			left -= d.x;
			top -= d.y;
			right += d.x;
			bottom += d.y;
		}

		/// <summary>
		/// Translates all four edges by v, so the size is kept.
		/// </summary>
		public static Rect operator +( Rect r, Vec2 v ) { return new Rect( r.left + v.x, r.top + v.y, r.right + v.x, r.bottom + v.y ); }
		public static bool operator ==( Rect a, Rect b ) { return a.left == b.left && a.top == b.top && a.right == b.right && a.bottom == b.bottom; }
		public static bool operator !=( Rect a, Rect b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Rect && this == (Rect)obj;
		}

		public override int GetHashCode()
		{
			return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", left, top, right, bottom );
		}
	}

	/// <summary>
	/// An integer rectangle by its edges.
	/// </summary>
	public struct Recti
	{
		int left, top, right, bottom;

		public Recti( int left, int top, int right, int bottom )
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public int Left { get { return left; } set { left = value; } }
		public int Top { get { return top; } set { top = value; } }
		public int Right { get { return right; } set { right = value; } }
		public int Bottom { get { return bottom; } set { bottom = value; } }
		public Vec2i Minimum { get { return new Vec2i( left, top ); } }
		public Vec2i Maximum { get { return new Vec2i( right, bottom ); } }
		public Vec2i Size { get { return new Vec2i( right - left, bottom - top ); } }

		public static bool operator ==( Recti a, Recti b ) { return a.left == b.left && a.top == b.top && a.right == b.right && a.bottom == b.bottom; }
		public static bool operator !=( Recti a, Recti b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Recti && this == (Recti)obj;
		}

		public override int GetHashCode()
		{
			// Shifting each edge into a different byte range spreads the fields; equal rectangles
			// still hash equal because == compares the same four fields.
			return left ^ ( top << 8 ) ^ ( right << 16 ) ^ ( bottom << 24 );
		}
	}

	/// <summary>
	/// A float range from Minimum to Maximum.
	/// </summary>
	[TypeConverter( typeof( MathTypeConverter<Range> ) )]
	public struct Range
	{
		/// <summary>
		/// Nothing enforces minimum ≤ maximum.
		/// </summary>
		float minimum, maximum;

		public Range( float minimum, float maximum )
		{
			this.minimum = minimum;
			this.maximum = maximum;
		}

		public float Minimum { get { return minimum; } set { minimum = value; } }
		public float Maximum { get { return maximum; } set { maximum = value; } }

		public static bool operator ==( Range a, Range b ) { return a.minimum == b.minimum && a.maximum == b.maximum; }
		public static bool operator !=( Range a, Range b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Range && this == (Range)obj;
		}

		public override int GetHashCode()
		{
			return minimum.GetHashCode() ^ maximum.GetHashCode();
		}

		public static Range Parse( string text )
		{
			// Reads minimum then maximum, the order ToString writes.
			float[] v = MathTypeConverter<Range>.ParseFloats( text, 2 );
			return new Range( v[ 0 ], v[ 1 ] );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", minimum, maximum );
		}
	}
}
