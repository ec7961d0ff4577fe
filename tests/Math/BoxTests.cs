/*
 * Checks oriented Box queries: point containment, ray entry and exit distances, separating-axis
 * overlap with boxes and axis-aligned bounds, plane side and distance, and transforming a box by a
 * Mat4. Most cases share a rotation of 45 degrees about Z, so the results differ from those of an
 * axis-aligned box of the same size.
 */
using Engine.MathEx;
using Xunit;

namespace Tests.EngineMath
{
	public class BoxTests
	{
		// Local X along the XY diagonal (45 degrees about Z).
		static readonly Mat3 diagonal = new Quat( 0, 0, 0.38268343f, 0.9238795f ).ToMat3();

		[Fact]
		public void OrientedBoxContainsPointsAlongItsOwnAxes()
		{
			// Extents are half sizes along the box's own axes. The point (2,2,0) is about 1.41
			// along the diagonal from the centre, within 2. The point (1.7,.3,0) is about 0.99
			// across the diagonal, past the half size 0.5. The point (1,1,.5) lies on the Z face,
			// so the boundary counts as inside.
			Box box = new Box( new Vec3( 1, 1, 0 ), new Vec3( 2, .5f, .5f ), diagonal );
			Assert.True( box.IsContainsPoint( new Vec3( 2, 2, 0 ) ) );
			Assert.False( box.IsContainsPoint( new Vec3( 1.7f, .3f, 0 ) ) );
			Assert.True( box.IsContainsPoint( new Vec3( 1, 1, .5f ) ) );
		}

		[Fact]
		public void RayGivesEntryAndExitAlongTheLine()
		{
			Box box = new Box( new Bounds( new Vec3( -1, -1, -1 ), new Vec3( 1, 1, 1 ) ) );
			float s1, s2;
			// The direction (2,0,0) is not unit length, so s1 and s2 count in steps of it: from x
			// -5 the ray reaches the face x=-1 at s=2 and the face x=1 at s=3.
			Assert.True( box.RayIntersection( new Ray( new Vec3( -5, 0, 0 ), new Vec3( 2, 0, 0 ) ), out s1, out s2 ) );
			Assert.Equal( 2, s1, 4 );
			Assert.Equal( 3, s2, 4 );
			// At y 2 the ray passes above the box, whose faces are at y ±1.
			Assert.False( box.RayIntersection( new Ray( new Vec3( -5, 2, 0 ), new Vec3( 1, 0, 0 ) ) ) );
		}

		[Fact]
		public void SeparatingAxisTestsForBoxesAndBounds()
		{
			// The bar reaches 2 along the diagonal from the origin, to about (1.41,1.41,0), and is
			// only 0.2 thick across it.
			Box rotated = new Box( Vec3.Zero, new Vec3( 2, .2f, .2f ), diagonal );
			// Overlaps the end of the diagonal bar, whose world bounds would also hold (1.6, -1.2).
			Assert.True( rotated.IsIntersectsBox( new Box( new Vec3( 1.6f, 1.6f, 0 ), new Vec3( .3f, .3f, .3f ), Mat3.Identity ) ) );
			Assert.False( rotated.IsIntersectsBox( new Box( new Vec3( 1.6f, -1.2f, 0 ), new Vec3( .3f, .3f, .3f ), Mat3.Identity ) ) );
			Assert.True( rotated.IsIntersectsBounds( new Bounds( new Vec3( 1, 1, -1 ), new Vec3( 2, 2, 1 ) ) ) );
			// These bounds lie inside the bar's world-aligned extent, which is about ±1.56 in X
			// and Y, but away from the diagonal, so only a test on the box's own axes can reject
			// them.
			Assert.False( rotated.IsIntersectsBounds( new Bounds( new Vec3( 1, -1.5f, -1 ), new Vec3( 2, -1, 1 ) ) ) );
		}

		[Fact]
		public void PlaneSideAndDistance()
		{
			// The rotation is about Z, so every box keeps a reach of 1 along the normal. The box
			// at z 5 spans 4..6, 2 above z=2, which gives the distance 2. The box at z -1 spans
			// -2..0, below. The box at z 2.5 spans 1.5..3.5, crossing the plane, so the side is
			// No.
			Plane plane = new Plane( new Vec3( 0, 0, 1 ), 2 );
			Box box = new Box( new Vec3( 0, 0, 5 ), new Vec3( 1, 1, 1 ), diagonal );
			Assert.Equal( Plane.Side.Positive, box.GetPlaneSide( plane ) );
			Assert.Equal( 2, box.GetPlaneDistance( plane ), 4 );
			Assert.Equal( Plane.Side.Negative, new Box( new Vec3( 0, 0, -1 ), new Vec3( 1, 1, 1 ), diagonal ).GetPlaneSide( plane ) );
			Assert.Equal( Plane.Side.No, new Box( new Vec3( 0, 0, 2.5f ), new Vec3( 1, 1, 1 ), diagonal ).GetPlaneSide( plane ) );
		}

		// Mended fault: Box * Mat4 left the scale in the axes, so tests after scaling failed.
		[Fact]
		public void ScaledBoxKeepsUnitAxesAndScaledExtents()
		{
			// Uniform scale 2 followed by a translation of 10 along X.
			Mat4 m = new Mat4( Mat3.FromScale( new Vec3( 2, 2, 2 ) ), new Vec3( 10, 0, 0 ) );
			Box box = new Box( Vec3.Zero, new Vec3( 1, 1, 1 ), diagonal ) * m;
			// The scale goes into the extents, 1 becoming 2. (11.3,1.3,0) is about 1.84 along the
			// diagonal from the new centre (10,0,0), so it is inside. (13,0,0) is about 2.12 on
			// both local axes, so it is outside.
			Assert.True( box.Extents.Equals( new Vec3( 2, 2, 2 ), 1e-5f ) );
			Assert.True( box.IsContainsPoint( new Vec3( 11.3f, 1.3f, 0 ) ) );
			Assert.False( box.IsContainsPoint( new Vec3( 13, 0, 0 ) ) );
			Box box2;
			Box source = new Box( Vec3.Zero, new Vec3( 1, 1, 1 ), Mat3.Identity );
			Box.Multiply( ref source, ref m, out box2 );
			// The ref/out Multiply must agree with the operator. The unit box becomes half size 2
			// at (10,0,0), so a ray starting at z -5 enters at z -2 (s=3) and leaves at z 2 (s=7).
			Assert.True( box2.RayIntersection( new Ray( new Vec3( 10, 0, -5 ), new Vec3( 0, 0, 1 ) ), out float s1, out float s2 ) );
			Assert.Equal( 3, s1, 4 );
			Assert.Equal( 7, s2, 4 );
		}
	}
}
