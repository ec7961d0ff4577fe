/*
 * Checks the platform layer against display and input state that it reads through native imports:
 * listing, changing and restoring video modes, setting and restoring gamma, and the system mouse
 * device reporting pointer motion. Independent observations come from the imported metric and
 * gamma ramp functions, and from X11 with the XTest extension, which moves the real pointer. Each
 * test changes shared display or input state, and on success it puts that state back before it
 * ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Platform;
using Xunit;

namespace PlatformTests
{
	public class PlatformTests
	{
		//observes the display state that the Win32 stand-in keeps
		[DllImport( "libwin32stub.so" )]
		static extern int GetSystemMetrics( int index );
		[DllImport( "libwin32stub.so" )]
		static extern IntPtr GetDesktopWindow();
		[DllImport( "libwin32stub.so" )]
		static extern IntPtr GetDC( IntPtr window );
		[DllImport( "libwin32stub.so" )]
		static extern int GetDeviceGammaRamp( IntPtr dc, ushort[] ramp );

		[DllImport( "libX11.so.6" )]
		static extern IntPtr XOpenDisplay( IntPtr name );
		[DllImport( "libX11.so.6" )]
		static extern int XWarpPointer( IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, uint width, uint height, int x, int y );
		[DllImport( "libX11.so.6" )]
		static extern IntPtr XDefaultRootWindow( IntPtr display );
		[DllImport( "libX11.so.6" )]
		static extern int XSync( IntPtr display, bool discard );
		[DllImport( "libX11.so.6" )]
		static extern int XCloseDisplay( IntPtr display );
		[DllImport( "libXtst.so.6" )]
		static extern int XTestFakeRelativeMotionEvent( IntPtr display, int x, int y, IntPtr delay );

		[Fact]
		public void VideoModesAreListedAndChangedAndRestored()
		{
			// Read before any change, so that the restored width can be compared with it at the
			// end.
			int desktopWidth = GetSystemMetrics( 0 );
			VideoMode mode = new VideoMode( new Vec2i( 800, 600 ), 32 );
			Assert.Contains( mode, DisplaySettings.VideoModes );
			Assert.True( DisplaySettings.VideoModeExists( new VideoMode( new Vec2i( 800, 600 ), 32 ) ) );
			Assert.False( DisplaySettings.VideoModeExists( new VideoMode( new Vec2i( 801, 600 ), 32 ) ) );

			// A mode that is not listed is refused and leaves the changed flag unset.
			Assert.False( DisplaySettings.ChangeVideoMode( new VideoMode( new Vec2i( 801, 600 ), 32 ) ) );
			Assert.False( DisplaySettings.VideoModeChanged );

			Assert.True( DisplaySettings.ChangeVideoMode( mode ) );
			Assert.True( DisplaySettings.VideoModeChanged );
			// Index 0 now reports 800, the width of the mode just set.
			Assert.Equal( 800, GetSystemMetrics( 0 ) );

			DisplaySettings.RestoreVideoMode();
			Assert.False( DisplaySettings.VideoModeChanged );
			Assert.Equal( desktopWidth, GetSystemMetrics( 0 ) );
		}

		[Fact]
		public void GammaIsSetAndRestored()
		{
			IntPtr dc = GetDC( GetDesktopWindow() );
			// The ramp holds 768 entries, three channels of 256, so indices 64 and 320 are the
			// same step in the first two channels.
			ushort[] saved = new ushort[ 768 ], ramp = new ushort[ 768 ];
			GetDeviceGammaRamp( dc, saved );

			GammaRamp.SetGamma( 2 );
			GetDeviceGammaRamp( dc, ramp );
			// Gamma 2 lifts the low entry above its saved value, keeps the channels equal and
			// leaves the top entry at the full 65535.
			Assert.True( ramp[ 64 ] > saved[ 64 ] && ramp[ 64 ] == ramp[ 64 + 256 ] && ramp[ 255 ] == 65535 );

			GammaRamp.RestoreGamma();
			GetDeviceGammaRamp( dc, ramp );
			Assert.Equal( saved, ramp );
		}

		[Fact]
		public void MouseDeviceReportsPointerMovement()
		{
			// A zero window handle fails to initialise and leaves no instance.
			Assert.False( SystemMouseDevice.Init( 0 ) );
			Assert.Null( SystemMouseDevice.Instance );

			IntPtr display = XOpenDisplay( IntPtr.Zero );
			using( Control control = new Control() )
			{
				// XSync flushes the warp to the server before Init reads the pointer.
				XWarpPointer( display, IntPtr.Zero, XDefaultRootWindow( display ), 0, 0, 0, 0, 100, 100 );
				XSync( display, false );
				Assert.True( SystemMouseDevice.Init( control.Handle.ToInt32() ) );

				// A relative move of (30,-20), flushed by XSync before the device reads it.
				XTestFakeRelativeMotionEvent( display, 30, -20, IntPtr.Zero );
				XSync( display, false );
				SystemMouseDevice.State state = SystemMouseDevice.Instance.GetState();
				Assert.Equal( 30, state.Position.X );
				Assert.Equal( -20, state.Position.Y );
				// A second read with no movement between the two gives 0, so GetState reports the
				// motion since the previous read, not an absolute position.
				Assert.Equal( 0, SystemMouseDevice.Instance.GetState().Position.X );

				// Re-centring the cursor, as EngineApp does in relative mode, is no motion of the mouse.
				Cursor.Position = new System.Drawing.Point( 400, 300 );
				state = SystemMouseDevice.Instance.GetState();
				Assert.Equal( 0, state.Position.X );
				Assert.Equal( 0, state.Position.Y );

				// Shutdown clears Instance, and the display is closed only after the control is
				// disposed.
				SystemMouseDevice.Shutdown();
				Assert.Null( SystemMouseDevice.Instance );
			}
			XCloseDisplay( display );
		}
	}
}
