/*
 * Row-vector 3x3 and 4x4 matrices: points are multiplied on the left, so v * a * b applies a and
 * then b. Mat3 holds rotation and scale; Mat4 pairs a Mat3 with a translation row, and ToMat3
 * takes the Mat3 back out. The ref/out overloads do the arithmetic, and the operators copy their
 * operands into them.
 */
using System;

namespace Engine.MathEx
{
	/// <summary>
	/// A 3x3 matrix for row vectors. Rows Item0..Item2 are the local X, Y and Z axes, so
	/// v * m = v.X * Item0 + v.Y * Item1 + v.Z * Item2.
	/// </summary>
	public struct Mat3
	{
		public Vec3 Item0, Item1, Item2;

		public static readonly Mat3 Identity = new Mat3( new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 0, 0, 1 ) );

		public Mat3( Vec3 item0, Vec3 item1, Vec3 item2 )
		{
			Item0 = item0;
			Item1 = item1;
			Item2 = item2;
		}

		public float this[ int row, int column ]
		{
			// The row number picks the row and the column goes to that row's Vec3 indexer; a row
			// other than 0, 1 or 2 throws.
			get { return row == 0 ? Item0[ column ] : row == 1 ? Item1[ column ] : row == 2 ? Item2[ column ] : throw new ArgumentOutOfRangeException( "row" ); }
			set
			{
				// Item0..Item2 are fields, so the Vec3 indexer writes into this matrix's row in
				// place rather than into a copy.
				if( row == 0 ) Item0[ column ] = value;
				else if( row == 1 ) Item1[ column ] = value;
				else if( row == 2 ) Item2[ column ] = value;
				else throw new ArgumentOutOfRangeException( "row" );
			}
		}

		public static Mat3 FromScale( Vec3 scale )
		{
			return new Mat3( new Vec3( scale.x, 0, 0 ), new Vec3( 0, scale.y, 0 ), new Vec3( 0, 0, scale.z ) );
		}

		public static void Multiply( ref Vec3 v, ref Mat3 m, out Vec3 result )
		{
			// Each output component is v dotted with a column: v = (1,2,3) with FromScale((2,3,4))
			// gives (2,6,12). The new Vec3 is built before it is assigned, so result may be the
			// same variable as v.
			result = new Vec3(
				v.x * m.Item0.x + v.y * m.Item1.x + v.z * m.Item2.x,
				v.x * m.Item0.y + v.y * m.Item1.y + v.z * m.Item2.y,
				v.x * m.Item0.z + v.y * m.Item1.z + v.z * m.Item2.z );
		}

		public static void Multiply( ref Mat3 a, ref Mat3 b, out Mat3 result )
		{
			Vec3 r0, r1, r2;
			// Each row of a is transformed by b, giving the matrix that applies a and then b. Rows
			// go to temporaries first, so result may alias a or b.
			Multiply( ref a.Item0, ref b, out r0 );
			Multiply( ref a.Item1, ref b, out r1 );
			Multiply( ref a.Item2, ref b, out r2 );
			result = new Mat3( r0, r1, r2 );
		}

		public static Mat3 operator *( Mat3 a, Mat3 b )
		{
			Mat3 result;
			Multiply( ref a, ref b, out result );
			return result;
		}

		public static Vec3 operator *( Vec3 v, Mat3 m )
		{
			Vec3 result;
			Multiply( ref v, ref m, out result );
			return result;
		}

		public void GetTranspose( out Mat3 result )
		{
			// Swaps rows and columns; for a pure rotation this is its inverse.
			result = new Mat3( new Vec3( Item0.x, Item1.x, Item2.x ), new Vec3( Item0.y, Item1.y, Item2.y ),
				new Vec3( Item0.z, Item1.z, Item2.z ) );
		}

		public bool Equals( ref Mat3 m, float epsilon )
		{
			// The tolerance is applied row by row through Vec3.Equals.
			return Item0.Equals( ref m.Item0, epsilon ) && Item1.Equals( ref m.Item1, epsilon ) && Item2.Equals( ref m.Item2, epsilon );
		}

		public static bool operator ==( Mat3 a, Mat3 b ) { return a.Item0 == b.Item0 && a.Item1 == b.Item1 && a.Item2 == b.Item2; }
		public static bool operator !=( Mat3 a, Mat3 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Mat3 && this == (Mat3)obj;
		}

		public override int GetHashCode()
		{
			return Item0.GetHashCode() ^ Item1.GetHashCode() ^ Item2.GetHashCode();
		}
	}

	/// <summary>
	/// A 4x4 matrix for row vectors: rows Item0..Item2 hold the axes and Item3 the translation.
	/// </summary>
	public struct Mat4
	{
		public Vec4 Item0, Item1, Item2, Item3;

		public static readonly Mat4 Identity = new Mat4( Mat3.Identity, Vec3.Zero );

		public Mat4( Mat3 rotation, Vec3 translation )
		{
			// Each matrix built here gets (0,0,0,1) as its fourth column; the point operator below
			// never reads that column and does no perspective divide.
			Item0 = new Vec4( rotation.Item0.x, rotation.Item0.y, rotation.Item0.z, 0 );
			Item1 = new Vec4( rotation.Item1.x, rotation.Item1.y, rotation.Item1.z, 0 );
			Item2 = new Vec4( rotation.Item2.x, rotation.Item2.y, rotation.Item2.z, 0 );
			Item3 = new Vec4( translation.x, translation.y, translation.z, 1 );
		}

		public void ToMat3( out Mat3 result )
		{
			result = new Mat3( new Vec3( Item0.x, Item0.y, Item0.z ), new Vec3( Item1.x, Item1.y, Item1.z ),
				new Vec3( Item2.x, Item2.y, Item2.z ) );
		}

		public Mat3 ToMat3()
		{
			Mat3 result;
			ToMat3( out result );
			return result;
		}

		/// <summary>
		/// Transforms the point v (w = 1).
		/// </summary>
		public static Vec3 operator *( Vec3 v, Mat4 m )
		{
			// The rows from Mat3 scale and rotate, then Item3 is added as translation: identity
			// rotation with translation (5,0,0) maps (1,2,3) to (6,2,3).
			return new Vec3(
				v.x * m.Item0.x + v.y * m.Item1.x + v.z * m.Item2.x + m.Item3.x,
				v.x * m.Item0.y + v.y * m.Item1.y + v.z * m.Item2.y + m.Item3.y,
				v.x * m.Item0.z + v.y * m.Item1.z + v.z * m.Item2.z + m.Item3.z );
		}

		public static Vec3 operator *( Mat4 m, Vec3 v )
		{
			// Gives the same result as v * m; operand order does not switch to column-vector math.
			return v * m;
		}

		public static bool operator ==( Mat4 a, Mat4 b ) { return a.Item0 == b.Item0 && a.Item1 == b.Item1 && a.Item2 == b.Item2 && a.Item3 == b.Item3; }
		public static bool operator !=( Mat4 a, Mat4 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Mat4 && this == (Mat4)obj;
		}

		public override int GetHashCode()
		{
			return Item0.GetHashCode() ^ Item1.GetHashCode() ^ Item2.GetHashCode() ^ Item3.GetHashCode();
		}
	}
}
