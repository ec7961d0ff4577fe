/*
 * Models a view frustum as an origin, an orientation matrix and four distances, and tests points,
 * axis-aligned bounds and oriented boxes against it. Each IsIntersectsFast overload first moves
 * its input into the frustum's local frame. In that frame X is depth, and the allowed Y and Z are
 * halfWidth and halfHeight scaled by depth over farDistance, so those two fields are the half
 * extents at the far plane. farDistanceInv caches 1 / farDistance, and the constructor, the
 * FarDistance setter and MoveFarDistance each refresh it. ToPoints turns the same values into the
 * eight world-space corners.
 */
using System;
using System.Diagnostics;
using Engine;

namespace Engine.MathEx
{
	/// <summary>
	/// Camera frustum.
	/// </summary>
	public struct Frustum
	{
		Vec3 origin;
		Mat3 axis;
		float nearDistance;
		float farDistance;
		/// <summary>
		/// Cached reciprocal used by every depth scaling; a farDistance of 0 makes it infinite,
		/// because the division is done in float.
		/// </summary>
		float farDistanceInv;
		/// <summary>
		/// Half extent along the local Y axis at the far plane; at depth d the allowed |Y| is
		/// halfWidth * d / farDistance, and halfHeight plays the same role for Z.
		/// </summary>
		float halfWidth;
		float halfHeight;

		/// <summary>
		/// Nothing is checked here: near may exceed far (see IsValid), and far of 0 leaves
		/// farDistanceInv infinite.
		/// </summary>
		public Frustum( Vec3 origin, Mat3 axis, float near, float far, float halfWidth, float halfHeight )
		{
			this.origin = origin;
			this.axis = axis;
			nearDistance = near;
			farDistance = far;
			farDistanceInv = 1 / far;
			this.halfWidth = halfWidth;
			this.halfHeight = halfHeight;
		}

		/// <summary>
		/// Static constructor
		/// </summary>
		static Frustum()
		{
		}

		/// <summary>
		/// Gets or sets the origin of this frustum.
		/// </summary>
		public Vec3 Origin
		{
			get { return origin; }
			set { origin = value; }
		}

		/// <summary>
		/// Gets or sets the matrix of orientation and scale of this frustum.
		/// </summary>
		public Mat3 Axis
		{
			get { return axis; }
			set { axis = value; }
		}

		/// <summary>
		/// Gets or sets the distance between this frustum and the near clipping plane.
		/// </summary>
		public float NearDistance
		{
			get { return nearDistance; }
			set
			{
				// Only nonnegativity is asserted; near < far is not enforced here, and IsValid
				// reports it.
				Trace.Assert( value >= 0 );
				nearDistance = value;
			}
		}

		/// <summary>
		/// Gets or sets the distance between this frustum and the far clipping plane.
		/// </summary>
		public float FarDistance
		{
			get { return farDistance; }
			set
			{
				Trace.Assert( value >= 0 );
				farDistance = value;
				// Keeps the cached reciprocal in step; a value of 0 passes the assert and makes it
				// infinite.
				farDistanceInv = 1.0f / farDistance;
			}
		}

		/// <summary>
		/// Gets or sets the width for halved size of the near clipping plane. 
		/// </summary>
		public float HalfWidth
		{
			get { return halfWidth; }
			set
			{
				// Must be strictly positive, unlike the distances, because the tests multiply it
				// by depth to get the side limits.
				Trace.Assert( value > 0 );
				halfWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the height for halved size of the near clipping plane. 
		/// </summary>
		public float HalfHeight
		{
			get { return halfHeight; }
			set
			{
				Trace.Assert( value > 0 );
				halfHeight = value;
			}
		}

		/// <summary>
		/// Determines whether this frustum is in valid state.
		/// </summary>
		public bool IsValid()
		{
			// This is the only ordering check, because the setters accept near >= far; equal
			// distances also count as invalid.
			return farDistance > nearDistance;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"></see> 
		/// is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"></see> to compare 
		/// with this instance.</param>
		public override bool Equals( object obj )
		{
			return ( obj is Frustum ) && ( this == (Frustum)obj );
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			// farDistanceInv is left out because it is derived from farDistance, which matches the
			// equality operators.
			return origin.GetHashCode() ^
				axis.GetHashCode() ^
				nearDistance.GetHashCode() ^
				farDistance.GetHashCode() ^
				halfWidth.GetHashCode() ^
				halfHeight.GetHashCode();
		}

		/// <summary>
		/// The equality operator.
		/// </summary>
		public static bool operator ==( Frustum v1, Frustum v2 )
		{
			// Exact float comparison of every stored field except the derived farDistanceInv.
			return
				v1.origin == v2.origin &&
				v1.axis == v2.axis &&
				v1.nearDistance == v2.nearDistance &&
				v1.farDistance == v2.farDistance &&
				v1.halfWidth == v2.halfWidth &&
				v1.halfHeight == v2.halfHeight;
		}

		/// <summary>
		/// The equality operator.
		/// </summary>
		public static bool operator !=( Frustum v1, Frustum v2 )
		{
			return
				v1.origin != v2.origin ||
				v1.axis != v2.axis ||
				v1.nearDistance != v2.nearDistance ||
				v1.farDistance != v2.farDistance ||
				v1.halfWidth != v2.halfWidth ||
				v1.halfHeight != v2.halfHeight;
		}

		/// <summary>
		/// Tests a world-space point against all six planes, and points on a boundary count as
		/// inside. Example: farDistance 100, halfWidth 50 and a local point at X 20 allow |Y| up to
		/// 50 * 20 / 100 = 10, so a Y of 12 is rejected.
		/// </summary>
		public bool IsIntersectsFast( Vec3 point )
		{
			Vec3 vi;
			Vec3.Subtract( ref point, ref origin, out vi );

			// inverse rotation
			Mat3 temp;
			// The transpose serves as the inverse rotation, which holds when axis is orthonormal;
			// vf is then the point in local coordinates.
			axis.GetTranspose( out temp );
			Vec3 vf;
			Mat3.Multiply( ref vi, ref temp, out vf );

			if( vf.X < nearDistance || vf.X > farDistance )
				return false;

			// Depth as a fraction of farDistance, which shrinks the far-plane half extents to this
			// depth.
			float dot = vf.X * farDistanceInv;

			if( Math.Abs( vf.Y ) > halfWidth * dot )
				return false;

			if( Math.Abs( vf.Z ) > halfHeight * dot )
				return false;

			return true;
		}

		/// <summary>
		/// Treats the bounds as a box with half size max - center; passing temp as the orientation
		/// is the same as the Box overload with an identity axis.
		/// </summary>
		public bool IsIntersectsFast( Bounds bounds )
		{
			Vec3 center;
			bounds.GetCenter( out center );
			Vec3 halfSize;
			Vec3.Subtract( ref bounds.max, ref center, out halfSize );

			// inverse rotation
			Mat3 temp;
			axis.GetTranspose( out temp );

			// calculate origin in world-space
			Vec3 temp2;
			Vec3.Subtract( ref center, ref origin, out temp2 );
			Vec3 o;
			Mat3.Multiply( ref temp2, ref temp, out o );

			return !IsCulledByPlanes( ref o, ref halfSize, ref temp );
		}

		public bool IsIntersectsFast( Box box )
		{
			Mat3 temp;
			axis.GetTranspose( out temp );

			// calculate origin in world-space
			Vec3 temp2;
			Vec3 temp3;
			Vec3.Subtract( ref box.center, ref origin, out temp3 );
			Mat3.Multiply( ref temp3, ref temp, out temp2 );

			// multiply transpose camera matrix with box matrix
			Mat3 temp4;
			// Rotates each box axis into the local frame, so the rows of temp4 are the box's axes
			// as seen from the frustum.
			Mat3.Multiply( ref box.axis, ref temp, out temp4 );

			return !IsCulledByPlanes( ref temp2, ref box.extents, ref temp4 );
		}

		/// <summary>
		/// Separating-plane test for a box with local center o, half extents h and axis rows m. For
		/// each plane, t is how far the center lies outside it and r is the box's projected radius,
		/// and t - r &gt; 0 puts the whole box outside. Example: near 1, o.X -3 and r 2 give t 4,
		/// so the box is culled. A result of false means no tested plane separates the box, not
		/// that it surely overlaps the frustum.
		/// </summary>
		bool IsCulledByPlanes( ref Vec3 o, ref Vec3 h, ref Mat3 m )
		{
			float t = nearDistance - o.X;
			// Projected radius onto the depth axis; the near and far planes share it because both
			// have normals along X.
			float r = System.Math.Abs( h.X * m.Item0.X ) + System.Math.Abs( h.Y * m.Item1.X ) + System.Math.Abs( h.Z * m.Item2.X );
			if( t - r > 0 ) return true;
			t = o.X - farDistance;
			if( t - r > 0 ) return true;

			Vec3 o2 = o;
			Mat3 m2 = m;

			// The side planes are symmetric about Y = 0, so the center and the Y column of m are
			// mirrored to positive Y and only the plane on that side is tested; working on the
			// copies leaves the caller's o and m unchanged.
			if( o2.Y < 0 )
			{
				o2.Y = -o2.Y;
				m2[ 0, 1 ] = -m2.Item0.Y;
				m2[ 1, 1 ] = -m2.Item1.Y;
				m2[ 2, 1 ] = -m2.Item2.Y;
			}

			// Signed, unnormalized distance to the plane far * y = halfWidth * x. r uses the same
			// unnormalized normal, so the comparison still holds. Example: far 100, halfWidth 50
			// and center (20, 15) give t = 1500 - 1000 = 500.
			t = farDistance * o2.Y - halfWidth * o2.X;
			r = System.Math.Abs( h.X * ( farDistance * m2.Item0.Y - halfWidth * m2.Item0.X ) ) + System.Math.Abs( h.Y * ( farDistance * m2.Item1.Y - halfWidth * m2.Item1.X ) ) + System.Math.Abs( h.Z * ( farDistance * m2.Item2.Y - halfWidth * m2.Item2.X ) );
			if( t - r > 0 ) return true;

			// Same mirroring and test for the top and bottom pair, using Z and halfHeight.
			if( o2.Z < 0 )
			{
				o2.Z = -o2.Z;
				m2[ 0, 2 ] = -m2.Item0.Z;
				m2[ 1, 2 ] = -m2.Item1.Z;
				m2[ 2, 2 ] = -m2.Item2.Z;
			}
			t = farDistance * o2.Z - halfHeight * o2.X;
			r = System.Math.Abs( h.X * ( farDistance * m2.Item0.Z - halfHeight * m2.Item0.X ) ) + System.Math.Abs( h.Y * ( farDistance * m2.Item1.Z - halfHeight * m2.Item1.X ) ) + System.Math.Abs( h.Z * ( farDistance * m2.Item2.Z - halfHeight * m2.Item2.X ) );
			if( t - r > 0 ) return true;

			return false;
		}

		/// <summary>
		/// Filling 8 vertices of this frustum. Points are in world-space. 
		/// </summary>
		public void ToPoints( ref Vec3[] points )
		{
			// A null or too short array is replaced by a new one of length 8, while a longer one
			// is reused and only its first eight entries are written.
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];

			Vec3 center, v1, v2;

			// near face
			// origin
			center.x = origin.x + axis.Item0.x * nearDistance;
			center.y = origin.y + axis.Item0.y * nearDistance;
			center.z = origin.z + axis.Item0.z * nearDistance;

			// compute vectors
			Vec3.Multiply( ref axis.Item1, halfWidth * nearDistance * farDistanceInv, out v1 );
			// The near-face half extents are the far ones scaled by near / far; for example near
			// 1, far 100 and halfWidth 50 give 0.5.
			Vec3.Multiply( ref axis.Item2, halfHeight * nearDistance * farDistanceInv, out v2 );

			// setup points
			points[ 0 ] = new Vec3( center.x + v1.x + v2.x, center.y + v1.y + v2.y, center.z + v1.z + v2.z );
			// Each face runs (+w,+h), (-w,+h), (-w,-h), (+w,-h), with Item1 as the width axis and
			// Item2 as the height axis; indices 4 to 7 repeat this order on the far face.
			points[ 1 ] = new Vec3( center.x - v1.x + v2.x, center.y - v1.y + v2.y, center.z - v1.z + v2.z );
			points[ 2 ] = new Vec3( center.x - v1.x - v2.x, center.y - v1.y - v2.y, center.z - v1.z - v2.z );
			points[ 3 ] = new Vec3( center.x + v1.x - v2.x, center.y + v1.y - v2.y, center.z + v1.z - v2.z );

			// far face
			center.x = origin.x + axis.Item0.x * farDistance;
			center.y = origin.y + axis.Item0.y * farDistance;
			center.z = origin.z + axis.Item0.z * farDistance;

			// At the far plane the stored half extents are used unscaled.
			Vec3.Multiply( ref axis.Item1, halfWidth, out v1 );
			Vec3.Multiply( ref axis.Item2, halfHeight, out v2 );

			points[ 4 ] = new Vec3( center.x + v1.x + v2.x, center.y + v1.y + v2.y, center.z + v1.z + v2.z );
			points[ 5 ] = new Vec3( center.x - v1.x + v2.x, center.y - v1.y + v2.y, center.z - v1.z + v2.z );
			points[ 6 ] = new Vec3( center.x - v1.x - v2.x, center.y - v1.y - v2.y, center.z - v1.z - v2.z );
			points[ 7 ] = new Vec3( center.x + v1.x - v2.x, center.y + v1.y - v2.y, center.z + v1.z - v2.z );
		}

		/// <summary>
		/// Move the far clipping plane of the frustum to a given distance. The chaning
		/// also affects the width and height of this frustum.
		/// </summary>
		public void MoveFarDistance( float far )
		{
			// farDistance must also be nonzero before this call, or ratio is not finite.
			Trace.Assert( far > nearDistance, StringTransforms.DecodeBase64Unicode( "ZgBhAHIAIAA+ACAAdABoAGkAcwAuAG4AZQBhAHIARABpAHMAdABhAG4AYwBlAA==" ) );

			// Scaling both half extents by the same ratio keeps the side-plane slopes. For
			// example, far 100 to 200 with halfWidth 50 gives 100, which is still 0.5 per unit of
			// depth.
			float ratio = far / farDistance;
			farDistance = far;

			halfWidth *= ratio;
			halfHeight *= ratio;
			farDistanceInv = 1 / farDistance;
		}

		/// <summary>
		/// Returns 1 for negative a and 0 otherwise; NaN also gives 1 because the comparison fails.
		/// </summary>
		int BoolToInt( float a )
		{
			return a >= 0 ? 0 : 1;
		}

		bool FloatLessThan( float a )
		{
			return a < 0;
		}

		bool FloatNotEqual( float a )
		{
			return a != 0;
		}

		/// <summary>
		/// On each axis and side, builds a three-bit index into points: bits 1 and 0 come from the
		/// signs of two axis components, and bit 2 from a dots entry. It returns true when that
		/// corner lies beyond the bounds' minimum or maximum. dots is read at indices 0 to 3 and
		/// points at 0 to 7.
		/// </summary>
		unsafe bool IsCulledByBoxProjection( ref Bounds bounds, ref Frustum frustum, Vec3* points, Vec3* dots )
		{
			int idx;
			float dot;

			float tx = -frustum.axis.Item1.X;
			float ty = -frustum.axis.Item2.X;
			// Check boundary in x-direction
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = -dots[ idx ].X;
			idx |= BoolToInt( dot ) << 2;
			// Any single axis side that excludes its corner ends the test; the blocks below repeat
			// the pattern with flipped signs and for Y and Z.
			if( points[ idx ].X < bounds.Minimum.X )
				return true;

			tx = frustum.axis.Item1.X;
			ty = frustum.axis.Item2.X;
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = dots[ idx ].X;
			idx |= BoolToInt( dot ) << 2;
			if( points[ idx ].X > bounds.Maximum.X )
				return true;

			tx = -frustum.axis.Item1.Y;
			ty = -frustum.axis.Item2.Y;
			// Check boundary in y-direction
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = -dots[ idx ].Y;
			idx |= BoolToInt( dot ) << 2;
			if( points[ idx ].Y < bounds.Minimum.Y )
				return true;

			tx = frustum.axis.Item1.Y;
			ty = frustum.axis.Item2.Y;
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = dots[ idx ].Y;
			idx |= BoolToInt( dot ) << 2;
			if( points[ idx ].Y > bounds.Maximum.Y )
				return true;

			tx = -frustum.axis.Item1.Z;
			ty = -frustum.axis.Item2.Z;
			// Check boundary in z-direction
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = -dots[ idx ].Z;
			idx |= BoolToInt( dot ) << 2;
			if( points[ idx ].Z < bounds.Minimum.Z )
				return true;

			tx = frustum.axis.Item1.Z;
			ty = frustum.axis.Item2.Z;
			idx = BoolToInt( tx ) << 1 | BoolToInt( ty );
			dot = dots[ idx ].Z;
			idx |= BoolToInt( dot ) << 2;
			if( points[ idx ].Z > bounds.Maximum.Z )
				return true;

			return false;
		}

		/// <summary>
		/// Segment test in local coordinates, with X as depth. For each plane whose endpoints lie
		/// on opposite sides, the crossing is at t1 = d1 / (d1 - d2), and it counts if it lies
		/// within that face. Example: near 1, p1.X 0 and p2.X 2 give d1 1, d2 -1 and t1 0.5, so the
		/// crossing is at depth 1.
		/// </summary>
		bool IsSegmentIntersects( ref Vec3 p1, ref Vec3 p2 )
		{
			float d1, d2, t1, t2, p;
			// res stays 1 only while p1 is strictly inside every tested plane (each d1 negative),
			// so a segment that starts inside is reported even without a crossing.
			int res = 1;

			float halfWidthPerDistance = halfWidth * farDistanceInv;
			float halfHeightPerDistance = halfHeight * farDistanceInv;

			Vec3 dt;
			Vec3.Subtract( ref p2, ref p1, out dt );

			// near plane

			if( nearDistance > 0 )
			{
				// With nearDistance 0 the near plane is skipped for both the crossing test and the
				// inside test.
				d1 = nearDistance - p1.X;
				res &= BoolToInt( d1 );

				// An endpoint exactly on the plane (d1 of 0) gives no crossing check on this
				// plane.
				if( FloatNotEqual( d1 ) )
				{
					d2 = nearDistance - p2.X;
					if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
					{
						t1 = d1 / (d1 - d2);
						if( System.Math.Abs( p1.Y + t1 * dt.Y ) <= nearDistance * halfWidthPerDistance &&
							System.Math.Abs( p1.Z + t1 * dt.Z ) <= nearDistance * halfHeightPerDistance )
							return true;
					}
				}
			}

			//far plane
			d1 = p1.X - farDistance;
			res &= BoolToInt( d1 );

			if( FloatNotEqual( d1 ) )
			{
				d2 = p2.X - farDistance;
				if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
				{
					t1 = d1 / (d1 - d2);
					if( System.Math.Abs( p1.Y + t1 * dt.Y ) <= farDistance * halfWidthPerDistance &&
						System.Math.Abs( p1.Z + t1 * dt.Z ) <= farDistance * halfHeightPerDistance )
						return true;
				}
			}

			//left plane
			float fpyz1 = farDistance * p1.Y;
			// Side-plane distances such as far * y - halfWidth * x are unnormalized. Only their
			// signs and the ratio d1 / (d1 - d2) are used, so the scale does not matter.
			float fpyz2 = farDistance * p2.Y;
			float hpx1 = halfWidth * p1.X;
			float hpx2 = halfWidth * p2.X;

			d1 = fpyz1 - hpx1;
			res &= BoolToInt( d1 );

			if( FloatNotEqual( d1 ) )
			{
				d2 = fpyz2 - hpx2;

				if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
				{
					t1 = d1 / (d1 - d2);
					p = p1.X + t1 * dt.X;
					// The crossing counts only if its depth p lies within [near, far] and its
					// other coordinate is within the half extent at that depth.
					if( p >= nearDistance &&
						p <= farDistance &&
						System.Math.Abs( p1.Z + t1 * dt.Z ) <= p * halfHeightPerDistance )
						return true;
				}
			}

			//right plane
			d1 = -fpyz1 - hpx1;
			res &= BoolToInt( d1 );

			if( FloatNotEqual( d1 ) )
			{
				d2 = -fpyz2 - hpx2;

				if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
				{
					t1 = d1 / (d1 - d2);
					p = p1.X + t1 * dt.X;
					if( p >= nearDistance &&
						p <= farDistance &&
						System.Math.Abs( p1.Z + t1 * dt.Z ) <= p * halfHeightPerDistance )
						return true;
				}
			}

			//bottom plane
			float fpzy1 = farDistance * p1.Z;
			float fpzy2 = farDistance * p2.Z;
			float hpy1 = halfHeight * p1.X;
			float hpy2 = halfHeight * p2.X;

			d1 = fpzy1 - hpy1;
			res &= BoolToInt( d1 );

			if( FloatNotEqual( d1 ) )
			{
				d2 = fpzy2 - hpy2;

				if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
				{
					t1 = d1 / (d1 - d2);
					p = p1.X + t1 * dt.X;
					if( p >= nearDistance &&
						p <= farDistance &&
						System.Math.Abs( p1.Y + t1 * dt.Y ) <= p * halfWidthPerDistance )
						return true;
				}
			}

			//top plane
			d1 = -fpzy1 - hpy1;
			res &= BoolToInt( d1 );

			if( FloatNotEqual( d1 ) )
			{
				d2 = -fpzy2 - hpy2;

				if( FloatLessThan( d1 ) ^ FloatLessThan( d2 ) )
				{
					t1 = d1 / (d1 - d2);
					p = p1.X + t1 * dt.X;
					if( p >= nearDistance &&
						p <= farDistance &&
						System.Math.Abs( p1.Y + t1 * dt.Y ) <= p * halfWidthPerDistance )
						return true;
				}
			}

			// No face crossing was found; the result is true only when p1 itself is inside.
			return res != 0;
		}

	}
}
