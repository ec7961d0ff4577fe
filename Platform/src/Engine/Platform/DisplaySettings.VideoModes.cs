using System.Collections.Generic;
using Engine.MathEx;
using static global::Module1;

namespace Engine.Platform
{
	public partial class DisplaySettings
	{
		const uint DM_BITSPERPEL = 0x40000;
		const uint DM_PELSWIDTH = 0x80000;
		const uint DM_PELSHEIGHT = 0x100000;
		const uint DM_DISPLAYFREQUENCY = 0x400000;
		const uint ENUM_CURRENT_SETTINGS = 0xffffffff;
		const uint CDS_FULLSCREEN = 4;

		static unsafe void GenerateVideoModes()
		{
			videoModes = new List<VideoMode>();
			_devicemodeA mode = new _devicemodeA();
			mode.dmSize = (ushort)sizeof( _devicemodeA );
			// The system lists a size once per frequency; each size and depth is kept once.
			for( uint n = 0; EnumDisplaySettingsA( null, n, &mode ) != 0; n++ )
			{
				VideoMode videoMode = new VideoMode( new Vec2i( (int)mode.dmPelsWidth, (int)mode.dmPelsHeight ), (int)mode.dmBitsPerPel );
				if( !videoModes.Contains( videoMode ) )
					videoModes.Add( videoMode );
			}
		}

		/// <summary>
		/// Switches the display to the specified mode. The refresh rate stays the current one
		/// unless <see cref="AllowChangeDisplayFrequency"/> is set.
		/// </summary>
		public static unsafe bool ChangeVideoMode( VideoMode videoMode )
		{
			_devicemodeA mode = new _devicemodeA();
			mode.dmSize = (ushort)sizeof( _devicemodeA );
			if( !allowChangeDisplayFrequency && EnumDisplaySettingsA( null, ENUM_CURRENT_SETTINGS, &mode ) != 0 )
				mode.dmFields = DM_DISPLAYFREQUENCY;
			else
				mode.dmFields = 0;
			mode.dmPelsWidth = (uint)videoMode.Size.X;
			mode.dmPelsHeight = (uint)videoMode.Size.Y;
			mode.dmBitsPerPel = (uint)videoMode.ColorDepth;
			mode.dmFields |= DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT;
			if( ChangeDisplaySettingsA( &mode, CDS_FULLSCREEN ) != 0 )
				return false;
			videoModeChanged = true;
			return true;
		}
	}
}
