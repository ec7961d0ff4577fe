/*
 * Represents rotations as quaternions with vector part x, y, z and scalar w, and converts them to
 * 3×3 rotation matrices and to roll, pitch and yaw angles in degrees. Multiplying two Quats
 * composes rotations. Multiplying a Quat and a Vec3 in either order rotates the vector by
 * expanding the sandwich product into two cross products. Angles.ToQuat builds the quaternion for
 * the same axis order that ToAngles reads back. Text parsing and formatting use four
 * space-separated invariant-culture floats in x y z w order.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A rotation quaternion. q1 * q2 is the Hamilton product (q2 applied first); v * q and q * v
	/// both rotate the row vector v by q.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	[TypeConverter( typeof( MathTypeConverter<Quat> ) )]
	public struct Quat
	{
		internal float x, y, z, w;

		/// <summary>
		/// With a zero vector part, the rotation operator's cross products vanish, so every vector
		/// is returned unchanged.
		/// </summary>
		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// v is copied verbatim into the vector part, with no sine or cosine applied, so this is
		/// not an axis-angle constructor.
		/// </summary>
		public Quat( Vec3 v, float w )
		{
			x = v.x;
			y = v.y;
			z = v.z;
			this.w = w;
		}

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Z { get { return z; } set { z = value; } }
		public float W { get { return w; } set { w = value; } }

		/// <summary>
		/// Component formulas of the Hamilton product; for example i = (1,0,0,0) times j =
		/// (0,1,0,0) gives x = 0, y = 0, z = a.x*b.y = 1, w = 0, that is k.
		/// </summary>
		public static Quat operator *( Quat a, Quat b )
		{
			return new Quat(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		/// <summary>
		/// Rotates v with t = 2(u × v) and v + w·t + u × t, which equals q v q⁻¹ only for unit q.
		/// Example: q = (0,0,√½,√½), 90° about Z, and v = (1,0,0) give t = (0,√2,0), w·t = (0,1,0),
		/// u × t = (-1,0,0), so the result is (0,1,0).
		/// </summary>
		public static Vec3 operator *( Quat q, Vec3 v )
		{
			Vec3 u = new Vec3( q.x, q.y, q.z );
			Vec3 t = Vec3.Cross( u, v ) * 2;
			return v + t * q.w + Vec3.Cross( u, t );
		}

		/// <summary>
		/// Delegates to the Quat-first operator, so operand order does not change the result.
		/// </summary>
		public static Vec3 operator *( Vec3 v, Quat q )
		{
			return q * v;
		}

		/// <summary>
		/// Exact per-component comparison, so q and -q compare unequal even though they rotate
		/// vectors identically.
		/// </summary>
		public static bool operator ==( Quat a, Quat b ) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
		public static bool operator !=( Quat a, Quat b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Quat && this == (Quat)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode();
		}

		/// <summary>
		/// Conjugate divided by the squared norm, so it also inverts non-unit quaternions. For
		/// example (0,0,0,2) gives inv = 1/4 and the result (0,0,0,0.5). A zero quaternion makes
		/// inv infinite, and 0 times infinity yields NaN components.
		/// </summary>
		public Quat GetInverse()
		{
			float inv = 1.0f / ( x * x + y * y + z * z + w * w );
			return new Quat( -x * inv, -y * inv, -z * inv, w * inv );
		}

		public void Normalize()
		{
			// A zero quaternion has length 0 and is left untouched rather than divided by zero.
			float length = (float)Math.Sqrt( x * x + y * y + z * z + w * w );
			if( length != 0 )
			{
				float inv = 1.0f / length;
				x *= inv;
				y *= inv;
				z *= inv;
				w *= inv;
			}
		}

		/// <summary>
		/// Rows are the rotated X, Y and Z axes, so v * ToMat3() equals v * this.
		/// </summary>
		public Mat3 ToMat3()
		{
			// Shared products for the standard rotation-matrix formulas, which assume a unit
			// quaternion; otherwise the rows are not orthonormal.
			float xx = x * x, yy = y * y, zz = z * z, xy = x * y, xz = x * z, yz = y * z, wx = w * x, wy = w * y, wz = w * z;
			return new Mat3(
				new Vec3( 1 - 2 * ( yy + zz ), 2 * ( xy + wz ), 2 * ( xz - wy ) ),
				new Vec3( 2 * ( xy - wz ), 1 - 2 * ( xx + zz ), 2 * ( yz + wx ) ),
				new Vec3( 2 * ( xz + wy ), 2 * ( yz - wx ), 1 - 2 * ( xx + yy ) ) );
		}

		/// <summary>
		/// Euler angles in degrees: roll about X, then pitch about Y, then yaw about Z.
		/// </summary>
		public Angles ToAngles()
		{
			// 2(wy − zx) is the sine of the pitch. Rounding can push it just outside [-1, 1],
			// where Asin returns NaN, so it is clamped first; pitch therefore lies within ±90
			// degrees.
			float sinPitch = Math.Max( -1, Math.Min( 1, 2 * ( w * y - z * x ) ) );
			return new Angles(
				MathFunctions.RadToDeg( MathFunctions.ATan( 2 * ( w * x + y * z ), 1 - 2 * ( x * x + y * y ) ) ),
				MathFunctions.RadToDeg( (float)Math.Asin( sinPitch ) ),
				MathFunctions.RadToDeg( MathFunctions.ATan( 2 * ( w * z + x * y ), 1 - 2 * ( y * y + z * z ) ) ) );
		}

		public static Quat Parse( string text )
		{
			// The four values are read in x y z w order, the same order ToString writes.
			float[] v = MathTypeConverter<Quat>.ParseFloats( text, 4 );
			return new Quat( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}

		public override string ToString()
		{
			// Invariant culture keeps '.' as the decimal separator, so the text parses back
			// regardless of the current culture.
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", x, y, z, w );
		}
	}

	/// <summary>
	/// Euler angles in degrees: Roll about X, Pitch about Y, Yaw about Z, applied in that order.
	/// </summary>
	public struct Angles
	{
		float roll, pitch, yaw;

		public Angles( float roll, float pitch, float yaw )
		{
			this.roll = roll;
			this.pitch = pitch;
			this.yaw = yaw;
		}

		public float this[ int index ]
		{
			// Index 0 is roll, 1 is pitch and 2 is yaw; any other index throws.
			get { return index == 0 ? roll : index == 1 ? pitch : index == 2 ? yaw : throw new ArgumentOutOfRangeException( "index" ); }
		}

		public Quat ToQuat()
		{
			// Each angle is converted to radians and halved, because quaternion components use
			// sines and cosines of half angles. For example, roll 180 gives r = π/2, cr = 0 and sr
			// = 1; with zero pitch and yaw the result is (1,0,0,0), a half turn about X.
			float r = MathFunctions.DegToRad( roll ) * .5f, p = MathFunctions.DegToRad( pitch ) * .5f, y = MathFunctions.DegToRad( yaw ) * .5f;
			float cr = MathFunctions.Cos( r ), sr = MathFunctions.Sin( r );
			float cp = MathFunctions.Cos( p ), sp = MathFunctions.Sin( p );
			float cy = MathFunctions.Cos( y ), sy = MathFunctions.Sin( y );
			// These products equal yaw × pitch × roll composed as quaternions, so roll is applied
			// first, matching what ToAngles decodes.
			return new Quat( sr * cp * cy - cr * sp * sy, cr * sp * cy + sr * cp * sy,
				cr * cp * sy - sr * sp * cy, cr * cp * cy + sr * sp * sy );
		}
	}
}
