using System;
using Engine.MathEx;

namespace Engine.UISystem
{
	public partial class EScrollBar
	{
		public delegate void ValueChangeDelegate( EScrollBar sender );

		/// <summary>
		/// Places the bar: a square as thick as the scroll bar on screen, moved along the track by
		/// Value, with its ends at the track's ends at the range's minimum and maximum.
		/// </summary>
		void UpdateControls()
		{
			if( barControl == null )
				return;

			Vec2 size = GetScreenSize() * ControlsWorld.Instance.ScreenTextureBaseSize;
			float length = valueRange.Maximum - valueRange.Minimum;
			float position = length != 0 ? ( scrollValue - valueRange.Minimum ) / length : 0;
			position = Math.Max( 0, Math.Min( position, 1 ) );
			if( !vertical )
			{
				float width = size.Y / size.X;
				barControl.Size = new ScaleValue( ScaleType.Local, new Vec2( width, 1 ) );
				barControl.Position = new ScaleValue( ScaleType.Local, new Vec2( position * ( 1 - width ), 0 ) );
			}
			else
			{
				float height = size.X / size.Y;
				barControl.Size = new ScaleValue( ScaleType.Local, new Vec2( 1, height ) );
				barControl.Position = new ScaleValue( ScaleType.Local, new Vec2( 0, position * ( 1 - height ) ) );
			}
		}
	}
}
