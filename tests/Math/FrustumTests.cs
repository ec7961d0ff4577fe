/*
 * Tests Frustum culling of points, axis-aligned bounds and oriented boxes, and the corner array
 * from ToPoints. Every case uses one shared frustum, built from an origin, an axis matrix whose
 * rows give its local axes, two distances of 1 and 10, and half sizes.
 */
using Engine.MathEx;
using Xunit;

namespace Tests.EngineMath
{
	public class FrustumTests
	{
		// Looks along +Y (local X), half sizes 5 at the far distance 10.
		static readonly Frustum frustum = new Frustum( Vec3.Zero,
			new Mat3( new Vec3( 0, 1, 0 ), new Vec3( -1, 0, 0 ), new Vec3( 0, 0, 1 ) ), 1, 10, 5, 5 );

		[Fact]
		public void CullsPointsBoundsAndBoxes()
		{
			Assert.True( frustum.IsIntersectsFast( new Vec3( 0, 5, 0 ) ) );
			// At distance 5 the half width shrinks to 2.5 (5 × 5/10), so x 3 is outside; y .5 is
			// nearer than the distance 1, so it is culled.
			Assert.False( frustum.IsIntersectsFast( new Vec3( 3, 5, 0 ) ) );
			Assert.False( frustum.IsIntersectsFast( new Vec3( 0, .5f, 0 ) ) );
			Assert.True( frustum.IsIntersectsFast( new Bounds( new Vec3( 2, 4, -1 ), new Vec3( 3, 6, 1 ) ) ) );
			Assert.False( frustum.IsIntersectsFast( new Bounds( new Vec3( 4, 4, -1 ), new Vec3( 5, 6, 1 ) ) ) );
			Assert.False( frustum.IsIntersectsFast( new Bounds( new Vec3( -1, 11, -1 ), new Vec3( 1, 12, 1 ) ) ) );
			Assert.True( frustum.IsIntersectsFast( new Box( new Vec3( 0, 5, 3.5f ), new Vec3( 1, 1, 1 ), Mat3.Identity ) ) );
			// The first box reaches down to z 2.5, just inside the half height 2.5 at distance 5.
			// The thin box starts at z 3.9, beyond it.
			Assert.False( frustum.IsIntersectsFast( new Box( new Vec3( 0, 5, 4 ), new Vec3( 1, .1f, .1f ), Mat3.Identity ) ) );
		}

		// Mended fault: Frustum named Matrix3/mat0..2; it now runs on Mat3 rows Item0..2.
		[Fact]
		public void CornersFollowTheAxisRows()
		{
			// The array is passed by ref and starts null, so ToPoints must create it before the
			// indexing below.
			Vec3[] points = null;
			frustum.ToPoints( ref points );
			// Near corners lie at distance 1 with half size 0.5 (5 × 1/10), and far corners at 10
			// with half size 5; pairs 0/2 and 4/6 are opposite corners of each face.
			Assert.True( points[ 0 ].Equals( new Vec3( -.5f, 1, .5f ), 1e-5f ) );
			Assert.True( points[ 2 ].Equals( new Vec3( .5f, 1, -.5f ), 1e-5f ) );
			Assert.True( points[ 4 ].Equals( new Vec3( -5, 10, 5 ), 1e-5f ) );
			Assert.True( points[ 6 ].Equals( new Vec3( 5, 10, -5 ), 1e-5f ) );
		}
	}
}
