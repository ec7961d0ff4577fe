using System;

namespace Engine.MathEx
{
	/// <summary>
	/// Defines geometry functions in 2D.
	/// </summary>
	public static partial class Geometry2D
	{
		/// <summary>
		/// Static constructor
		/// </summary>
		static Geometry2D()
		{
		}

		/// <summary>
		/// Draws a line in 2D, callback method will be called when a pixel should be filled.
		/// </summary>
		/// <param name="start">The start position of the line.</param>
		/// <param name="end">The end position of the line.</param>
		/// <param name="drawPixelCallback">Event handler.</param>
		public static void DrawLine( Vec2i start, Vec2i end, DrawPixelDelegate drawPixelCallback )
		{
			int x1 = start.X;
			int x2 = end.X;
			int y1 = start.Y;
			int y2 = end.Y;
			int dx = x2 - x1 >= 0 ? 1 : -1;
			int dy = y2 - y1 >= 0 ? 1 : -1;
			int lengthX = Math.Abs( x2 - x1 );
			int lengthY = Math.Abs( y2 - y1 );
			int length = Math.Max( lengthX, lengthY );

			if( length == 0 )
			{
				drawPixelCallback( new Vec2i( x1, y1 ) );
				return;
			}

			//0<=yx<=1
			if( lengthY <= lengthX )
			{
				//step along x axis
				int x = x1;
				int y = y1;
				int runningSum = -lengthX;
				length++;
				while( length != 0 )
				{
					length--;
					drawPixelCallback( new Vec2i( x, y ) );
					x += dx;
					runningSum += 2 * lengthY;
					if( runningSum > 0 )
					{
						runningSum -= 2 * lengthX;
						y += dy;
					}
				}
			}
			else
			{
				//step along y axis
				int x = x1;
				int y = y1;
				int runningSum = -lengthY;
				length++;
				while( length != 0 )
				{
					length--;
					drawPixelCallback( new Vec2i( x, y ) );
					y += dy;
					runningSum += 2 * lengthX;
					if( runningSum > 0 )
					{
						runningSum -= 2 * lengthY;
						x += dx;
					}
				}
			}
		}

		unsafe static void DrawLineToDepthBuffer( int* minBuffer, int* maxBuffer, Recti clipping, Vec2i start, Vec2i end )
		{
			DrawLine( start, end, delegate( Vec2i point )
			{
				if( point.Y >= clipping.Top && point.Y < clipping.Bottom )
				{
					Vec2i p = point;

					if( p.X < clipping.Left )
						p.X = clipping.Left;
					if( p.X >= clipping.Right )
						p.X = clipping.Right - 1;

					if( p.X < minBuffer[ p.Y ] )
						minBuffer[ p.Y ] = p.X;
					if( p.X > maxBuffer[ p.Y ] )
						maxBuffer[ p.Y ] = p.X;
				}
			} );
		}
	}
}
