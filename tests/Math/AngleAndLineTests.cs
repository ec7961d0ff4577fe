/*
 * Exercises angle and line helpers by direct assertions. It checks Degree arithmetic, comparison,
 * parsing and type conversion, then Geometry2D.DrawLine through a helper that gathers every
 * visited pixel into a list, so that whole pixel sequences can be compared in order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Xunit;

namespace Tests.EngineMath
{
	public class AngleAndLineTests
	{
		[Fact]
		public void DegreeArithmeticAndRadians()
		{
			Degree d = new Degree( 30 ) + 15;
			Assert.Equal( 45f, (float)d );
			Assert.Equal( 90f, (float)( d * 2 ), 4 );
			// Adding a Radian of PI/2 to 45 degrees yields 135 in degrees, so mixed units meet in
			// degrees here; 3 digits of precision leave room for float rounding of PI.
			Assert.Equal( 135f, (float)( d + new Radian( MathFunctions.PI / 2 ) ), 3 );
			Assert.Equal( MathFunctions.PI / 4, (float)d.InRadians(), 5 );
			Assert.True( d > new Degree( 44 ) );
		}

		[Fact]
		public void DegreeParsesAndConvertsFromText()
		{
			Assert.Equal( 12.5f, (float)Degree.Parse( "12.5" ) );
			TypeConverter converter = TypeDescriptor.GetConverter( typeof( Degree ) );
			Assert.Equal( new Degree( 30 ), converter.ConvertFrom( "30" ) );
			Assert.Throws<System.FormatException>( () => converter.ConvertFrom( "abc" ) );
		}

		/// <summary>
		/// DrawLine reports pixels through a callback, and the list keeps them in visiting order,
		/// which the sequence assertions below rely on.
		/// </summary>
		static List<Vec2i> Line( Vec2i start, Vec2i end )
		{
			List<Vec2i> pixels = new List<Vec2i>();
			Geometry2D.DrawLine( start, end, delegate( Vec2i p ) { pixels.Add( p ); } );
			return pixels;
		}

		[Fact]
		public void DrawLineVisitsEachPixelOnce()
		{
			Assert.Equal( new[] { new Vec2i( 0, 0 ), new Vec2i( 1, 0 ), new Vec2i( 2, 1 ), new Vec2i( 3, 1 ), new Vec2i( 4, 2 ) },
				Line( new Vec2i( 0, 0 ), new Vec2i( 4, 2 ) ) );
			// The pixels run from the start point (1,3) down to (0,1), so a line drawn backwards
			// is not reordered to run the other way.
			Assert.Equal( new[] { new Vec2i( 1, 3 ), new Vec2i( 1, 2 ), new Vec2i( 0, 1 ) }, Line( new Vec2i( 1, 3 ), new Vec2i( 0, 1 ) ) );
		}

		// Mended fault: a zero-length line reported its pixel twice.
		[Fact]
		public void ZeroLengthLineDrawsOnePixel()
		{
			Assert.Equal( new[] { new Vec2i( 2, 3 ) }, Line( new Vec2i( 2, 3 ), new Vec2i( 2, 3 ) ) );
		}
	}
}
