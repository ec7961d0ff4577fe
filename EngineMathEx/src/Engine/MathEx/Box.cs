/*
 * Represents an oriented box in 3D as a center, half-size extents and a Mat3 whose rows are the
 * box's local axes. It converts between that form, the axis-aligned Bounds type, corner points and
 * transformed boxes. Corner and bounds code builds world points as the center plus each extent
 * times its axis row. RayIntersection, GetPlaneSide and GetPlaneDistance instead multiply by the
 * transpose of axis to move into box space, which undoes the rotation only while the rows are
 * orthonormal. The containment and separating-axis tests likewise read each extent as a distance
 * along a unit-length row.
 */
using System;
using System.ComponentModel;

namespace Engine.MathEx
{
	/// <summary>
	/// An oriented solid 3D box defined by center, extents and axis.
	/// </summary>
	[TypeConverter( typeof( GeneralTypeConverter<Box> ) )]
	public struct Box
	{
		/// <summary>
		/// World-space middle of the box; every corner, projection and separating-axis distance is
		/// measured from here.
		/// </summary>
		internal Vec3 center;
		/// <summary>
		/// Half sizes along the matching rows of axis, so the full edge lengths are twice these
		/// values; a negative X component marks the box as cleared.
		/// </summary>
		internal Vec3 extents;
		/// <summary>
		/// Rows Item0, Item1 and Item2 are the box's local X, Y and Z directions; the tests below
		/// expect them to be unit length and mutually perpendicular.
		/// </summary>
		internal Mat3 axis;

		/// <summary>
		/// A degenerate box at the origin with zero extents; IsCleared returns false for it because
		/// 0 is not below 0.
		/// </summary>
		public static readonly Box Zero = new Box( Vec3.Zero, Vec3.Zero, Mat3.Identity );
		/// <summary>
		/// Extents of -1e30 make IsCleared true, and IsContainsPoint returns false for every point,
		/// since an absolute projection can never exceed a negative extent.
		/// </summary>
		public static readonly Box Cleared = new Box( Vec3.Zero, new Vec3( -1e30f, -1e30f, -1e30f ), Mat3.Identity );

		/////////////////////////////////////////

		public Box( Box source )
		{
			center = source.center;
			extents = source.extents;
			axis = source.axis;
		}

		/// <summary>
		/// Generic constructor for box.
		/// </summary>
		/// <param name="center"></param>
		/// <param name="extents"></param>
		/// <param name="axis"></param>
		public Box( Vec3 center, Vec3 extents, Mat3 axis )
		{
			this.center = center;
			this.extents = extents;
			this.axis = axis;
		}

		/// <summary>
		/// Constructor for point.
		/// </summary>
		/// <param name="point"></param>
		public Box( Vec3 point )
		{
			// A zero-size box at the point with identity axis; IsContainsPoint accepts only that
			// exact point.
			this.center = point;
			this.extents = Vec3.Zero;
			this.axis = Mat3.Identity;
		}

		/// <summary>
		/// Build box to bounds with identity axis.
		/// </summary>
		/// <param name="bounds"></param>
		public Box( Bounds bounds )
		{
			//center
			bounds.GetCenter( out center );

			//extents
			Vec3.Subtract( ref bounds.max, ref center, out extents );

			//axis
			axis = Mat3.Identity;
		}

		/// <summary>
		/// Build box to bounds.
		/// </summary>
		/// <param name="bounds"></param>
		public Box( Bounds bounds, Vec3 origin, Mat3 axis )
		{
			//center
			Vec3 center;
			// The local center is rotated by axis and then offset by origin, while the extents
			// stay as measured in the bounds' own frame; for example bounds (0,0,0)-(4,2,2) with
			// identity axis and origin (10,0,0) give center (12,1,1) and extents (2,1,1).
			bounds.GetCenter( out center );

			//extents
			Vec3.Subtract( ref bounds.max, ref center, out extents );

			// The local variable named center shadows the field, which is why the final result is
			// written through this.center.
			Vec3 temp;
			Mat3.Multiply( ref center, ref axis, out temp );
			Vec3.Add( ref origin, ref temp, out this.center );
			this.axis = axis;
		}

		/// <summary>
		/// The center of the box.
		/// </summary>
		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		public Vec3 Center
		{
			get { return center; }
			set { center = value; }
		}

		/// <summary>
		/// The half sizes of the box along its axes.
		/// </summary>
		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		public Vec3 Extents
		{
			get { return extents; }
			set { extents = value; }
		}

		/// <summary>
		/// Setting this replaces the whole frame; assigning rows that are not unit length makes the
		/// extents no longer match the true size.
		/// </summary>
		public Mat3 Axis
		{
			get { return axis; }
			set { axis = value; }
		}

		/// <summary>
		/// Tolerant comparison, in contrast to the == operator, which compares all three parts
		/// exactly.
		/// </summary>
		public bool Equals( Box v, float epsilon )
		{
			if( !center.Equals( ref v.center, epsilon ) )
				return false;
			if( !extents.Equals( ref v.extents, epsilon ) )
				return false;
			if( !axis.Equals( ref v.axis, epsilon ) )
				return false;
			return true;
		}

		public bool IsCleared()
		{
			// Only the X extent is checked, so a box with a negative Y or Z but non-negative X
			// does not count as cleared.
			return extents.X < 0.0f;
		}

		/// <summary>
		/// Full edge lengths are twice the extents; extents (1,2,3) give 2*4*6 = 48. Two negative
		/// extents multiply to a positive volume.
		/// </summary>
		public float GetVolume()
		{
			float v1 = extents.X * 2;
			float v2 = extents.Y * 2;
			float v3 = extents.Z * 2;
			return v1 * v2 * v3;
		}

		/// <summary>
		/// Each face moves outward by d along its axis; extents (1,1,1) with d = 0.5 become
		/// (1.5,1.5,1.5), and a negative d shrinks the box and can drive it into the cleared state.
		/// </summary>
		public void Expand( float d )
		{
			extents.X += d;
			extents.Y += d;
			extents.Z += d;
		}

		/// <summary>
		/// Combines the three component hashes with XOR, so boxes that are equal under == hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			return center.GetHashCode() ^ extents.GetHashCode() ^ axis.GetHashCode();
		}

		/// <summary>
		/// Exact component equality with no tolerance; use Equals(Box, float) for values that went
		/// through arithmetic.
		/// </summary>
		public static bool operator ==( Box v1, Box v2 )
		{
			return v1.center == v2.center && v1.extents == v2.extents && v1.axis == v2.axis;
		}

		public static bool operator !=( Box v1, Box v2 )
		{
			return v1.center != v2.center || v1.extents != v2.extents || v1.axis != v2.axis;
		}

		public override bool Equals( object obj )
		{
			return ( obj is Box ) && ( this == (Box)obj );
		}

		/// <summary>
		/// Only the center moves; extents and axis are copied unchanged.
		/// </summary>
		public static Box operator +( Box b, Vec3 v )
		{
			Box temp;
			Vec3.Add( ref b.center, ref v, out temp.center );
			temp.extents = b.extents;
			temp.axis = b.axis;
			return temp;
		}

		/// <summary>
		/// Rotates the center about the world origin and composes the axis rows with m. Extents are
		/// left as they are, so any scale in m stays inside the axis rows, unlike the Mat4
		/// overload.
		/// </summary>
		public static Box operator *( Box b, Mat3 m )
		{
			Box temp;
			Mat3.Multiply( ref b.center, ref m, out temp.center );
			temp.extents = b.extents;
			Mat3.Multiply( ref b.axis, ref m, out temp.axis );
			return temp;
		}

		/// <summary>
		/// The method allows only scale and translate of box in the matrix; the scale goes into the extents.
		/// </summary>
		public static Box operator *( Box b, Mat4 m )
		{
			// Worked example: identity axis, extents (1,1,1), center (1,0,0) and a Mat4 whose Mat3
			// part scales uniformly by 2. The axis rows become (2,0,0),(0,2,0),(0,0,2) and the
			// center becomes (2,0,0). MoveScaleToExtents then makes the rows unit and the extents
			// (2,2,2). Finally the Item3 offset is added.
			Box temp; Mat3 temp3;
			m.ToMat3( out temp3 );
			Box.Multiply( ref b, ref temp3, out temp );
			temp.MoveScaleToExtents();
			// The Item3 offset is added after the Mat3 part has been applied, so it is neither
			// rotated nor scaled.
			temp.center.X += m.Item3.X;
			temp.center.Y += m.Item3.Y;
			temp.center.Z += m.Item3.Z;
			return temp;
		}

		/// <summary>
		/// Same as operator + with a Vec3, but takes both inputs by reference and writes into
		/// result.
		/// </summary>
		public static void Add( ref Box b, ref Vec3 v, out Box result )
		{
			Vec3.Add( ref b.center, ref v, out result.center );
			result.extents = b.extents;
			result.axis = b.axis;
		}

		/// <summary>
		/// Same as operator * with a Mat3, but takes both inputs by reference and writes into
		/// result; extents pass through unchanged.
		/// </summary>
		public static void Multiply( ref Box b, ref Mat3 m, out Box result )
		{
			Mat3.Multiply( ref b.center, ref m, out result.center );
			result.extents = b.extents;
			Mat3.Multiply( ref b.axis, ref m, out result.axis );
		}

		/// <summary>
		/// The method allows only scale and translate of box in the matrix; the scale goes into the extents.
		/// </summary>
		public static void Multiply( ref Box b, ref Mat4 m, out Box result )
		{
			Mat3 temp3;
			m.ToMat3( out temp3 );
			Box.Multiply( ref b, ref temp3, out result );
			// Must follow the Mat3 multiply, because that step is what puts the matrix's scale
			// into the axis rows.
			result.MoveScaleToExtents();
			result.center.X += m.Item3.X;
			result.center.Y += m.Item3.Y;
			result.center.Z += m.Item3.Z;
		}

		/// <summary>
		/// Takes the scale out of the axis rows into the extents, so the axes stay unit length.
		/// </summary>
		void MoveScaleToExtents()
		{
			// Each row is normalized in place, and its extent is multiplied by the value Normalize
			// returns for that row. Per the summary above, this keeps the world-space size while
			// leaving the rows unit length, which the intersection tests rely on.
			float x = axis.Item0.Normalize(), y = axis.Item1.Normalize(), z = axis.Item2.Normalize();
			extents = new Vec3( extents.X * x, extents.Y * y, extents.Z * z );
		}

		public static Box Add( ref Box b, ref Vec3 v )
		{
			Box temp;
			Vec3.Add( ref b.center, ref v, out temp.center );
			temp.extents = b.extents;
			temp.axis = b.axis;
			return temp;
		}

		public static Box Multiply( ref Box b, ref Mat3 m )
		{
			Box result;
			Box.Multiply( ref b, ref m, out result );
			return result;
		}

		public static Box Multiply( ref Box b, ref Mat4 m )
		{
			Box result;
			Box.Multiply( ref b, ref m, out result );
			return result;
		}

		/// <summary>
		/// Convert box to 8 vertices.
		/// </summary>
		/// <param name="points"></param>
		public void ToPoints( ref Vec3[] points )
		{
			// A null or too-short array is replaced, and the caller sees the new array through
			// ref. A longer array is reused, and only its first 8 slots are written.
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			// v0, v1 and v2 are the half-edge vectors; va and vb are the centers of the faces at
			// -X and +X.
			Vec3 v0, v1, v2;
			Vec3 va, vb;
			Vec3.Multiply( extents.X, ref axis.Item0, out v0 );
			Vec3.Multiply( extents.Y, ref axis.Item1, out v1 );
			Vec3.Multiply( extents.Z, ref axis.Item2, out v2 );
			Vec3.Subtract( ref center, ref v0, out va );
			Vec3.Add( ref center, ref v0, out vb );
			// v0 and v1 are reused here as (Y - Z) and (Y + Z) half-edges, so each corner is one
			// face center plus or minus one of these two vectors.
			Vec3.Subtract( ref v1, ref v2, out v0 );
			Vec3.Add( ref v1, ref v2, out v1 );
			// Corner order in local signs: 0(-,-,-) 1(+,-,-) 2(+,+,-) 3(-,+,-) 4(-,-,+) 5(+,-,+)
			// 6(+,+,+) 7(-,+,+). Indices 0-3 circle the -Z face and 4-7 circle the +Z face in the
			// same order.
			points[ 0 ] = va - v1;
			points[ 1 ] = vb - v1;
			points[ 2 ] = vb + v0;
			points[ 3 ] = va + v0;
			points[ 4 ] = va - v0;
			points[ 5 ] = vb - v0;
			points[ 6 ] = vb + v1;
			points[ 7 ] = va + v1;
		}

		/// <summary>
		/// Writes the same eight corners in the same order as ToPoints, straight through the
		/// pointer with no length check, so the caller must supply room for at least 8 Vec3 values.
		/// </summary>
		internal unsafe void WriteCorners( Vec3* points )
		{
			Vec3 v0, v1, v2;
			Vec3 va, vb;
			Vec3.Multiply( extents.X, ref axis.Item0, out v0 );
			Vec3.Multiply( extents.Y, ref axis.Item1, out v1 );
			Vec3.Multiply( extents.Z, ref axis.Item2, out v2 );
			Vec3.Subtract( ref center, ref v0, out va );
			Vec3.Add( ref center, ref v0, out vb );
			Vec3.Subtract( ref v1, ref v2, out v0 );
			Vec3.Add( ref v1, ref v2, out v1 );
			*( points + 0 ) = va - v1;
			*( points + 1 ) = vb - v1;
			*( points + 2 ) = vb + v0;
			*( points + 3 ) = va + v0;
			*( points + 4 ) = va - v0;
			*( points + 5 ) = vb - v0;
			*( points + 6 ) = vb + v1;
			*( points + 7 ) = va + v1;
		}

		/// <summary>
		/// Returns the axis-aligned bounds around the eight corners, which is larger than the box
		/// itself whenever it is rotated.
		/// </summary>
		public Bounds ToBounds()
		{
			Bounds result;
			Vec3 v0, v1, v2;
			Vec3 va, vb, vc, vd;
			Vec3.Multiply( extents.X, ref axis.Item0, out v0 );
			Vec3.Multiply( extents.Y, ref axis.Item1, out v1 );
			Vec3.Multiply( extents.Z, ref axis.Item2, out v2 );
			Vec3.Subtract( ref center, ref v0, out va );
			Vec3.Add( ref center, ref v0, out vb );
			// vc and vd are the (Y - Z) and (Y + Z) half-edge sums, the same vectors ToPoints
			// builds, and the corners below are visited in the ToPoints order.
			Vec3.Subtract( ref v1, ref v2, out vc );
			Vec3.Add( ref v1, ref v2, out vd );
			Vec3 tempv;
			// min and max both start at the first corner, so no empty bounds value is needed; the
			// seven Add calls that follow widen it to cover the other corners.
			Vec3.Subtract( ref va, ref vd, out tempv );
			result.min = tempv;
			result.max = tempv;

			Vec3.Subtract( ref vb, ref vd, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref vb, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref va, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Subtract( ref va, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Subtract( ref vb, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref vb, ref vd, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref va, ref vd, out tempv );
			result.Add( ref tempv );
			return result;
		}

		/// <summary>
		/// Same corner walk as the returning ToBounds overload, written into an out parameter
		/// instead of a returned value.
		/// </summary>
		public void ToBounds( out Bounds result )
		{
			Vec3 v0, v1, v2;
			Vec3 va, vb, vc, vd;
			Vec3.Multiply( extents.X, ref axis.Item0, out v0 );
			Vec3.Multiply( extents.Y, ref axis.Item1, out v1 );
			Vec3.Multiply( extents.Z, ref axis.Item2, out v2 );
			Vec3.Subtract( ref center, ref v0, out va );
			Vec3.Add( ref center, ref v0, out vb );
			Vec3.Subtract( ref v1, ref v2, out vc );
			Vec3.Add( ref v1, ref v2, out vd );
			Vec3 tempv;
			Vec3.Subtract( ref va, ref vd, out tempv );
			result.min = tempv;
			result.max = tempv;

			Vec3.Subtract( ref vb, ref vd, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref vb, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref va, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Subtract( ref va, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Subtract( ref vb, ref vc, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref vb, ref vd, out tempv );
			result.Add( ref tempv );
			Vec3.Add( ref va, ref vd, out tempv );
			result.Add( ref tempv );
		}

		/// <summary>
		/// Projects the offset from the center onto each axis row and compares it with that extent.
		/// A point exactly on a face counts as inside because the test is strictly greater-than.
		/// With center 0, extents (1,1,1) and identity axis, (1,0.5,0) is inside and (1.01,0,0) is
		/// not.
		/// </summary>
		public bool IsContainsPoint( Vec3 point )
		{
			Vec3 temp;
			Vec3.Subtract( ref point, ref center, out temp );
			if( Math.Abs( Vec3.Dot( ref temp, ref axis.Item0 ) ) > extents.X )
				return false;
			if( Math.Abs( Vec3.Dot( ref temp, ref axis.Item1 ) ) > extents.Y )
				return false;
			if( Math.Abs( Vec3.Dot( ref temp, ref axis.Item2 ) ) > extents.Z )
				return false;
			return true;
		}

		/// <summary>
		/// One slab plane in parametric form: the ray point at parameter t must satisfy a*t &gt;=
		/// b. A positive a yields a lower limit b/a that may raise scale1, and a negative a yields
		/// an upper limit that may lower scale2. Either way the test fails once the range becomes
		/// empty. When a is 0 the ray runs parallel to the plane, and it fails only if b &gt; 0,
		/// meaning the origin is outside that plane.
		/// </summary>
		static bool ClipTest( float a, float b, ref float scale1, ref float scale2 )
		{
			if( a > 0 )
			{
				if( b > a * scale2 )
					return false;
				if( b > a * scale1 )
					scale1 = b / a;
			}
			else if( a < 0 )
			{
				if( b > a * scale1 )
					return false;
				if( b > a * scale2 )
					scale2 = b / a;
			}
			else
			{
				if( b > 0 )
					return false;
			}

			return true;
		}

		public bool RayIntersection( Ray ray, out float scale1, out float scale2 )
		{
			Mat3 transformAxis;
			// The transpose moves the ray into box space, where the box spans -extents to +extents
			// on each axis; this inverse holds only for orthonormal rows.
			axis.GetTranspose( out transformAxis );

			Vec3 origin, temp;
			Vec3.Subtract( ref ray.origin, ref center, out temp );
			Mat3.Multiply( ref temp, ref transformAxis, out origin );

			Vec3 direction;
			Mat3.Multiply( ref ray.direction, ref transformAxis, out direction );

			// The range starts as effectively infinite in both directions and is not clamped to t
			// >= 0, so scale1 can be negative when the origin is inside the box or past it.
			float s1 = -1e30f, s2 = 1e30f;
			// The && chain stops at the first failing slab, so on a false result scale1 and scale2
			// hold only partial limits. Example with a unit cube at the origin and a ray from
			// (-3,0,0) with direction (2,0,0): the first X test sets s1 = 1 and the second sets s2
			// = 2. The Y and Z tests pass because a = 0 and b = -1.
			bool result = ClipTest( direction.X, -origin.X - extents.X, ref s1, ref s2 ) &&
				ClipTest( -direction.X, origin.X - extents.X, ref s1, ref s2 ) &&
				ClipTest( direction.Y, -origin.Y - extents.Y, ref s1, ref s2 ) &&
				ClipTest( -direction.Y, origin.Y - extents.Y, ref s1, ref s2 ) &&
				ClipTest( direction.Z, -origin.Z - extents.Z, ref s1, ref s2 ) &&
				ClipTest( -direction.Z, origin.Z - extents.Z, ref s1, ref s2 );

			scale1 = s1;
			scale2 = s2;

			return result;
		}

		/// <summary>
		/// Returns only the hit flag and discards the parameter range.
		/// </summary>
		public bool RayIntersection( Ray ray )
		{
			float dummy1, dummy2;
			return RayIntersection( ray, out dummy1, out dummy2 );
		}

		/// <summary>
		/// Both boxes must be normalized.
		/// </summary>
		public bool IsIntersectsBox( Box b )
		{
			// A separating-axis test with fifteen candidate axes: this box's three rows, b's three
			// rows, and the nine cross products of one row from each. On every axis the projected
			// center distance is compared with the sum of the two projected half sizes, and the
			// first axis that separates them returns false.
			float A0, A1, A2;
			float B0, B1, B2;
			float C0, C1, C2;
			Vec3 D = Vec3.Zero;

			Vec3 tempTranslate;
			Vec3.Subtract( ref b.center, ref center, out tempTranslate );

			// A0..C2 are the dot products of this box's rows with b's rows, forming the rotation
			// from b's frame into this frame; their absolute values ar0..ar8 give projected radii.
			// D collects the center offset expressed in this box's axes.
			A0 = axis.Item0.X * b.axis.Item0.X + axis.Item0.Y * b.axis.Item0.Y + axis.Item0.Z * b.axis.Item0.Z;
			B0 = axis.Item0.X * b.axis.Item1.X + axis.Item0.Y * b.axis.Item1.Y + axis.Item0.Z * b.axis.Item1.Z;
			C0 = axis.Item0.X * b.axis.Item2.X + axis.Item0.Y * b.axis.Item2.Y + axis.Item0.Z * b.axis.Item2.Z;
			D.X = axis.Item0.X * tempTranslate.X + axis.Item0.Y * tempTranslate.Y + axis.Item0.Z * tempTranslate.Z;
			float ar0 = Math.Abs( A0 );
			float ar1 = Math.Abs( B0 );
			float ar2 = Math.Abs( C0 );
			float AbsD = Math.Abs( D.X );
			float tempExt0 = extents.X;
			float tempExt1 = b.extents.X * ar0 + b.extents.Y * ar1 + b.extents.Z * ar2;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			A1 = axis.Item1.X * b.axis.Item0.X + axis.Item1.Y * b.axis.Item0.Y + axis.Item1.Z * b.axis.Item0.Z;
			B1 = axis.Item1.X * b.axis.Item1.X + axis.Item1.Y * b.axis.Item1.Y + axis.Item1.Z * b.axis.Item1.Z;
			C1 = axis.Item1.X * b.axis.Item2.X + axis.Item1.Y * b.axis.Item2.Y + axis.Item1.Z * b.axis.Item2.Z;
			D.Y = axis.Item1.X * tempTranslate.X + axis.Item1.Y * tempTranslate.Y + axis.Item1.Z * tempTranslate.Z;
			float ar3 = Math.Abs( A1 );
			float ar4 = Math.Abs( B1 );
			float ar5 = Math.Abs( C1 );
			AbsD = Math.Abs( D.Y );
			tempExt0 = extents.Y;
			tempExt1 = b.extents.X * ar3 + b.extents.Y * ar4 + b.extents.Z * ar5;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			A2 = axis.Item2.X * b.axis.Item0.X + axis.Item2.Y * b.axis.Item0.Y + axis.Item2.Z * b.axis.Item0.Z;
			B2 = axis.Item2.X * b.axis.Item1.X + axis.Item2.Y * b.axis.Item1.Y + axis.Item2.Z * b.axis.Item1.Z;
			C2 = axis.Item2.X * b.axis.Item2.X + axis.Item2.Y * b.axis.Item2.Y + axis.Item2.Z * b.axis.Item2.Z;
			D.Z = axis.Item2.X * tempTranslate.X + axis.Item2.Y * tempTranslate.Y + axis.Item2.Z * tempTranslate.Z;
			float ar6 = Math.Abs( A2 );
			float ar7 = Math.Abs( B2 );
			float ar8 = Math.Abs( C2 );
			AbsD = Math.Abs( D.Z );
			tempExt0 = extents.Z;
			tempExt1 = b.extents.X * ar6 + b.extents.Y * ar7 + b.extents.Z * ar8;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			// Axes of b: the offset is projected straight onto b's rows, and this box's radius is
			// gathered from the same ar values read down the matrix columns.
			AbsD = Math.Abs( Vec3.Dot( ref tempTranslate, ref b.axis.Item0 ) );
			tempExt0 = extents.X * ar0 + extents.Y * ar3 + extents.Z * ar6;
			tempExt1 = b.extents.X;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( Vec3.Dot( ref tempTranslate, ref b.axis.Item1 ) );
			tempExt0 = extents.X * ar1 + extents.Y * ar4 + extents.Z * ar7;
			tempExt1 = b.extents.Y;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( Vec3.Dot( ref tempTranslate, ref b.axis.Item2 ) );
			tempExt0 = extents.X * ar2 + extents.Y * ar5 + extents.Z * ar8;
			tempExt1 = b.extents.Z;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			// The nine cross-product axes reuse D and the rotation terms instead of forming the
			// cross products explicitly. An exact tie (distance equal to the radius sum) does not
			// separate, so touching boxes count as intersecting.
			AbsD = Math.Abs( D.Z * A1 - D.Y * A2 );
			tempExt0 = extents.Y * ar6 + extents.Z * ar3;
			tempExt1 = b.extents.Y * ar2 + b.extents.Z * ar1;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Z * B1 - D.Y * B2 );
			tempExt0 = extents.Y * ar7 + extents.Z * ar4;
			tempExt1 = b.extents.X * ar2 + b.extents.Z * ar0;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Z * C1 - D.Y * C2 );
			tempExt0 = extents.Y * ar8 + extents.Z * ar5;
			tempExt1 = b.extents.X * ar1 + b.extents.Y * ar0;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * A2 - D.Z * A0 );
			tempExt0 = extents.X * ar6 + extents.Z * ar0;
			tempExt1 = b.extents.Y * ar5 + b.extents.Z * ar4;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * B2 - D.Z * B0 );
			tempExt0 = extents.X * ar7 + extents.Z * ar1;
			tempExt1 = b.extents.X * ar5 + b.extents.Z * ar3;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * C2 - D.Z * C0 );
			tempExt0 = extents.X * ar8 + extents.Z * ar2;
			tempExt1 = b.extents.X * ar4 + b.extents.Y * ar3;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * A0 - D.X * A1 );
			tempExt0 = extents.X * ar3 + extents.Y * ar0;
			tempExt1 = b.extents.Y * ar8 + b.extents.Z * ar7;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * B0 - D.X * B1 );
			tempExt0 = extents.X * ar4 + extents.Y * ar1;
			tempExt1 = b.extents.X * ar8 + b.extents.Z * ar6;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * C0 - D.X * C1 );
			tempExt0 = extents.X * ar5 + extents.Y * ar2;
			tempExt1 = b.extents.X * ar7 + b.extents.Y * ar6;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			// No axis separated the boxes.
			return true;
		}

		/// <summary>
		/// Both bounds must be normalized.
		/// </summary>
		public bool IsIntersectsBounds( Bounds bounds )
		{
			// The same fifteen-axis test as IsIntersectsBox, with the bounds treated as a box with
			// identity axis. The dot products between frames therefore reduce to the components of
			// this box's rows, and the bounds extents are max minus center.
			float A0, A1, A2;
			float B3, B4, B5, B6, B7, B8;

			Vec3 boundsCenter;
			bounds.GetCenter( out boundsCenter );

			Vec3 tempTranslate;
			Vec3.Subtract( ref boundsCenter, ref center, out tempTranslate );
			Vec3 D = Vec3.Zero;

			Vec3 boundsExtents;
			Vec3.Subtract( ref bounds.max, ref boundsCenter, out boundsExtents );

			// A0..A2 are Item0's components and B3..B8 are Item1's and Item2's; they fill the same
			// roles as the dot-product terms in IsIntersectsBox.
			A0 = axis.Item0.X;
			A1 = axis.Item0.Y;
			A2 = axis.Item0.Z;
			D.X = Vec3.Dot( ref axis.Item0, ref tempTranslate );
			float ar0 = Math.Abs( A0 );
			float ar1 = Math.Abs( A1 );
			float ar2 = Math.Abs( A2 );
			float AbsD = Math.Abs( D.X );
			float tempExt0 = extents.X;
			float tempExt1 = boundsExtents.X * ar0 + boundsExtents.Y * ar1 + boundsExtents.Z * ar2;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			B3 = axis.Item1.X;
			B4 = axis.Item1.Y;
			B5 = axis.Item1.Z;
			D.Y = Vec3.Dot( ref axis.Item1, ref tempTranslate );
			float ar3 = Math.Abs( B3 );
			float ar4 = Math.Abs( B4 );
			float ar5 = Math.Abs( B5 );
			AbsD = Math.Abs( D.Y );
			tempExt0 = extents.Y;
			tempExt1 = boundsExtents.X * ar3 + boundsExtents.Y * ar4 + boundsExtents.Z * ar5;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			B6 = axis.Item2.X;
			B7 = axis.Item2.Y;
			B8 = axis.Item2.Z;
			D.Z = Vec3.Dot( ref axis.Item2, ref tempTranslate );
			float ar6 = Math.Abs( B6 );
			float ar7 = Math.Abs( B7 );
			float ar8 = Math.Abs( B8 );
			AbsD = Math.Abs( D.Z );
			tempExt0 = extents.Z;
			tempExt1 = boundsExtents.X * ar6 + boundsExtents.Y * ar7 + boundsExtents.Z * ar8;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			// The world X, Y and Z axes are the bounds' own axes, so the offset's components serve
			// directly as the projected distances.
			AbsD = Math.Abs( tempTranslate.X );
			tempExt0 = extents.X * ar0 + extents.Y * ar3 + extents.Z * ar6;
			tempExt1 = boundsExtents.X;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( tempTranslate.Y );
			tempExt0 = extents.X * ar1 + extents.Y * ar4 + extents.Z * ar7;
			tempExt1 = boundsExtents.Y;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( tempTranslate.Z );
			tempExt0 = extents.X * ar2 + extents.Y * ar5 + extents.Z * ar8;
			tempExt1 = boundsExtents.Z;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Z * B3 - D.Y * B6 );
			tempExt0 = extents.Y * ar6 + extents.Z * ar3;
			tempExt1 = boundsExtents.Y * ar2 + boundsExtents.Z * ar1;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Z * B4 - D.Y * B7 );
			tempExt0 = extents.Y * ar7 + extents.Z * ar4;
			tempExt1 = boundsExtents.X * ar2 + boundsExtents.Z * ar0;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Z * B5 - D.Y * B8 );
			tempExt0 = extents.Y * ar8 + extents.Z * ar5;
			tempExt1 = boundsExtents.X * ar1 + boundsExtents.Y * ar0;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * B6 - D.Z * A0 );
			tempExt0 = extents.X * ar6 + extents.Z * ar0;
			tempExt1 = boundsExtents.Y * ar5 + boundsExtents.Z * ar4;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * B7 - D.Z * A1 );
			tempExt0 = extents.X * ar7 + extents.Z * ar1;
			tempExt1 = boundsExtents.X * ar5 + boundsExtents.Z * ar3;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.X * B8 - D.Z * A2 );
			tempExt0 = extents.X * ar8 + extents.Z * ar2;
			tempExt1 = boundsExtents.X * ar4 + boundsExtents.Y * ar3;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * A0 - D.X * B3 );
			tempExt0 = extents.X * ar3 + extents.Y * ar0;
			tempExt1 = boundsExtents.Y * ar8 + boundsExtents.Z * ar7;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * A1 - D.X * B4 );
			tempExt0 = extents.X * ar4 + extents.Y * ar1;
			tempExt1 = boundsExtents.X * ar8 + boundsExtents.Z * ar6;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			AbsD = Math.Abs( D.Y * A2 - D.X * B5 );
			tempExt0 = extents.X * ar5 + extents.Y * ar2;
			tempExt1 = boundsExtents.X * ar7 + boundsExtents.Y * ar6;
			if( AbsD > tempExt0 + tempExt1 )
				return false;

			return true;
		}

		/// <summary>
		/// Checks whether the box is on which side of the plane.
		/// </summary>
		/// <param name="plane">The plane in which it is necessary to check facade of Box.</param>
		/// <returns>PlaneSide.Positive - the box is on a front side of the plane, PlaneSide.Negative - behind , PlaneSide.No - crosses the plane.</returns>
		public Plane.Side GetPlaneSide( Plane plane )
		{
			// Moves the plane normal into box space so that the box's radius along it becomes the
			// sum of |extent * component|.
			Vec3 normalBoundsAxis;
			Mat3 temp;
			axis.GetTranspose( out temp );
			Vec3 temp2 = plane.Normal;
			Mat3.Multiply( ref temp2, ref temp, out normalBoundsAxis );

			float sigma;
			plane.GetDistance( ref center, out sigma );

			// r is the half-length of the box projected onto the normal. For identity axis,
			// extents (1,1,1) and normal (0,0,1), r = 1; a center distance of 3 gives Positive,
			// while 0.5 gives No.
			float r = Math.Abs( extents.X * normalBoundsAxis.X ) + Math.Abs( extents.Y * normalBoundsAxis.Y )
			   + Math.Abs( extents.Z * normalBoundsAxis.Z );

			// Strict comparisons mean a box that only touches the plane (sigma equal to r) is
			// reported as No.
			if( ( sigma - r ) > 0 )
				return Plane.Side.Positive;

			if( ( sigma + r ) < 0 )
				return Plane.Side.Negative;

			return Plane.Side.No;
		}

		/// <summary>
		/// Determines the distance from the center box to the given plane.
		/// </summary>
		/// <param name="plane">The plane which need to calculate distance. </param>
		/// <returns>The distance from the center box to the plane, if when Box - on a front side of the plane is positive, if when behind plane is negative. If box crosses the plane returns 0.</returns>
		public float GetPlaneDistance( Plane plane )
		{
			// Same projection as GetPlaneSide. The value returned is the gap between the plane and
			// the box's nearest point rather than its center: a center distance of 3 with r = 1
			// returns 2, and -3 returns -2.
			Vec3 normalBoundsAxis;
			Mat3 temp;
			axis.GetTranspose( out temp );
			Vec3 temp2 = plane.Normal;
			Mat3.Multiply( ref temp2, ref temp, out normalBoundsAxis );

			float sigma;
			plane.GetDistance( ref center, out sigma );

			float r = Math.Abs( extents.X * normalBoundsAxis.X ) + Math.Abs( extents.Y * normalBoundsAxis.Y )
			   + Math.Abs( extents.Z * normalBoundsAxis.Z );

			// These two branches cannot both hold when r is non-negative, so their order matters
			// only for boxes with negative extents.
			if( ( sigma - r ) > 0 )
				return sigma - r;

			if( ( sigma + r ) < 0 )
				return sigma + r;

			return 0;
		}
	}
}
