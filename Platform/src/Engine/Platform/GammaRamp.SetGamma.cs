using System;
using static global::Module1;

namespace Engine.Platform
{
	public unsafe partial class GammaRamp
	{
		//the ramp of the display before the first change: red, green and blue, 256 entries each
		static ushort[] savedRamp = new ushort[ 3 * 256 ];

		/// <summary>
		/// Sets the gamma of the display; 1 puts back the ramp saved before the first change.
		/// </summary>
		public static void SetGamma( float gamma )
		{
			HWND__* window = GetDesktopWindow();
			HDC__* dc = GetDC( window );
			if( dc == null )
				return;

			ushort[] ramp = savedRamp;
			fixed( ushort* saved = savedRamp )
			{
				if( !gammaRampInitialized )
					gammaRampInitialized = GetDeviceGammaRamp( dc, saved ) != 0;
			}
			if( gamma != 1 )
			{
				ramp = new ushort[ 3 * 256 ];
				for( int n = 0; n < 256; n++ )
				{
					double value = Math.Pow( n / 255.0, 1.0 / gamma ) * 65535;
					ramp[ n ] = ramp[ n + 256 ] = ramp[ n + 512 ] = (ushort)Math.Min( value, 65535 );
				}
			}
			fixed( ushort* pointer = ramp )
				SetDeviceGammaRamp( dc, pointer );

			ReleaseDC( window, dc );
		}
	}
}
