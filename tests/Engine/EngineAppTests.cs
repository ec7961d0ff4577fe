/*
 * Runs EngineApp through a test subclass that counts ticks and frames, records what its key and
 * button handlers receive, and lets each test add its own UI drawing. xUnit builds a fresh app for
 * each test in the constructor, over a temporary data folder and config path. A ten-second
 * WinForms timer asks the app to exit if a run stalls, and Dispose shuts the engine and file
 * system down and deletes the folder. Input reaches the window in one of two ways: as real X
 * events sent through libX11, so the WinForms message path runs, or by invoking Control's
 * protected On* handlers by reflection. Cursor and gamma state are read back through the
 * Win32-named calls that libwin32stub.so exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Platform;
using Engine.Renderer;
using Engine.SoundSystem;
using Xunit;

namespace Tests.Engine
{
	/// <summary>
	/// Overrides the engine's hooks only to count and record. OnRender requests exit once StopAfter
	/// frames are drawn, so Run ends on its own, and OnTick counts after the base behaviour has
	/// run.
	/// </summary>
	class TestApp : EngineApp
	{
		/// <summary>
		/// StopAfter defaults to the 12 frames the first test expects; a test sets it to
		/// int.MaxValue when something else must end the run.
		/// </summary>
		public int Ticks, Renders, StopAfter = 12;
		/// <summary>
		/// Codes are appended in arrival order with repeats kept, so tests can check both presence
		/// and sequence.
		/// </summary>
		public List<Keys> KeysDown = new List<Keys>(), KeysUp = new List<Keys>();
		public List<MouseButtons> ButtonsDown = new List<MouseButtons>();
		public Action<GuiRenderer> RenderUI;

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			Ticks++;
		}

		protected override void OnRender()
		{
			// The pre-increment counts this frame: with StopAfter 12, frame 12 calls ShouldExit
			// and Renders ends at 12.
			if( ++Renders >= StopAfter )
				ShouldExit();
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			if( RenderUI != null )
				RenderUI( renderer );
		}

		protected override bool OnKeyDown( KeyEventArgs e )
		{
			KeysDown.Add( e.KeyCode );
			return false;
		}

		protected override bool OnKeyUp( KeyEventArgs e )
		{
			KeysUp.Add( e.KeyCode );
			return false;
		}

		protected override bool OnMouseDown( MouseButtons button )
		{
			ButtonsDown.Add( button );
			return false;
		}

		public Form Form
		{
			// The cast throws InvalidCastException if the engine's window control is not a Form.
			get { return (Form)WindowControl; }
		}

		// Raises a window event as WinForms does, through the control's protected On* method.
		public void Raise( Control control, string name, EventArgs e )
		{
			// The method is looked up on Control, not on the runtime type, and Invoke wraps
			// anything the handler throws in a TargetInvocationException.
			typeof( Control ).GetMethod( name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance )
				.Invoke( control, new object[] { e } );
		}
	}

	/// <summary>
	/// Sends key and button events to a window through the X server, as a user's input arrives.
	/// </summary>
	static class X11
	{
		/// <summary>
		/// The fields follow the layout Xlib uses for key and button events, where the button
		/// number sits in the key code's place; Size fixes the marshalled size beyond the last
		/// field.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Size = 192 )]
		struct InputEvent
		{
			public int type;
			public IntPtr serial;
			public int sendEvent;
			public IntPtr display, window, root, subwindow, time;
			public int x, y, xRoot, yRoot;
			public uint state, code;
			public int sameScreen;
		}

		[DllImport( "libX11.so.6" )] static extern IntPtr XOpenDisplay( IntPtr name );
		[DllImport( "libX11.so.6" )] static extern IntPtr XDefaultRootWindow( IntPtr display );
		[DllImport( "libX11.so.6" )] static extern uint XKeysymToKeycode( IntPtr display, IntPtr keysym );
		[DllImport( "libX11.so.6" )] static extern int XSendEvent( IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref InputEvent e );
		[DllImport( "libX11.so.6" )] static extern int XFlush( IntPtr display );
		[DllImport( "libX11.so.6" )] static extern int XSetInputFocus( IntPtr display, IntPtr window, int revertTo, IntPtr time );

		/// <summary>
		/// Opened once, when the class is first used, and shared by every call; IntPtr.Zero makes
		/// Xlib take the display from the DISPLAY environment variable.
		/// </summary>
		static IntPtr display = XOpenDisplay( IntPtr.Zero );

		// Gives the window the input focus, as a window manager does for the window a user picks.
		public static void Focus( Control control )
		{
			XSetInputFocus( display, control.Handle, 2, IntPtr.Zero );
			XFlush( display );
			// Pumping messages for about 200 ms gives the focus change time to reach the form
			// before the caller continues.
			for( int n = 0; n < 20; n++ )
			{
				Thread.Sleep( 10 );
				Application.DoEvents();
			}
		}

		// type: 2 key press, 3 key release, 4 button press, 5 button release.
		public static void Send( Control control, int type, uint code )
		{
			InputEvent e = new InputEvent();
			e.type = type;
			e.sendEvent = 1;
			e.display = display;
			e.window = control.Handle;
			e.root = XDefaultRootWindow( display );
			e.x = e.y = 10;
			// Key events carry a keysym, which is turned into this server's keycode; button events
			// carry the button number as it is, for example 1 for the left button.
			e.code = type < 4 ? XKeysymToKeycode( display, (IntPtr)code ) : code;
			e.sameScreen = 1;
			XSendEvent( display, control.Handle, false, IntPtr.Zero, ref e );
			XFlush( display );
			// The same pump as in Focus lets the form handle the event, so the caller's asserts
			// see the updated state.
			for( int n = 0; n < 20; n++ )
			{
				Thread.Sleep( 10 );
				Application.DoEvents();
			}
		}
	}

	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which these need because the engine and
	/// VirtualFileSystem hold static state.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class EngineAppTests : IDisposable
	{
		[DllImport( "libwin32stub.so" )]
		static extern IntPtr GetDC( IntPtr window );
		[DllImport( "libwin32stub.so" )]
		static extern int GetDeviceGammaRamp( IntPtr dc, ushort[] ramp );
		[DllImport( "libwin32stub.so" )]
		static extern int ShowCursor( int show );

		// The display counter of the system cursor, read by one step up and back.
		static int CursorCount()
		{
			// ShowCursor returns the counter after its change. With the counter at -1, showing
			// returns 0, count is -1, and hiding brings the counter back to -1.
			int count = ShowCursor( 1 ) - 1;
			ShowCursor( 0 );
			return count;
		}

		readonly string directory = Path.Combine( Path.GetTempPath(), "engineapp_" + Guid.NewGuid().ToString( "N" ) );
		TestApp app = new TestApp();
		System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer();

		public EngineAppTests()
		{
			// The file system is rooted in the folder and ConfigName set before Init; Create
			// builds the window only after Init has succeeded.
			Directory.CreateDirectory( directory );
			VirtualFileSystem.Init( directory );
			EngineApp.ConfigName = Path.Combine( directory, "App.config" );
			Assert.True( EngineApp.Init( app ) );
			Assert.True( app.Create() );
			// A run that stalls ends after 10 seconds and fails its checks.
			guard.Interval = 10000;
			// A WinForms timer fires only while messages are pumped, so the guard acts during Run.
			guard.Tick += delegate( object sender, EventArgs e ) { app.ShouldExit(); };
			guard.Start();
		}

		public void Dispose()
		{
			guard.Dispose();
			EngineApp.Shutdown();
			EngineApp.ConfigName = null;
			VirtualFileSystem.Shutdown();
			Directory.Delete( directory, true );
		}

		[Fact]
		public void RunsFramesWithFpsAndCountersAndShutsDown()
		{
			// Starting one second back lets a config still count as written during this test when
			// its write time was rounded down.
			DateTime start = DateTime.UtcNow.AddSeconds( -1 );
			Assert.True( app.Form.Visible );
			Assert.Equal( app.WindowTitle, app.Form.Text );
			Assert.Equal( new Vec2i( 800, 600 ), app.VideoMode.Size );
			Assert.Equal( 800, app.Form.ClientSize.Width );
			Assert.NotNull( SoundWorld.Instance );
			SoundWorld.Instance.MasterChannelGroup.Pause = true;
			Assert.True( app.DefaultSoundChannelGroup.Pause, "pause" );
			SoundWorld.Instance.MasterChannelGroup.Pause = false;

			// Frames 1-6 draw the FPS text, frames 7-12 the performance counters as well; the
			// statistics read at a frame's start count the draws of the frame before.
			app.ShowFPS = true;
			int fpsDraws = 0, counterDraws = 0;
			// Reads the previous frame's GUI buffer draws once in each phase, and from frame 6 on
			// adds the performance counters to the UI pass.
			app.RenderUI = delegate( GuiRenderer renderer )
			{
				int draws = RendererWorld.Instance.GetStatistics().GuiRenderersBufferDraws;
				if( app.Renders == 5 )
					fpsDraws = draws;
				if( app.Renders == 11 )
					counterDraws = draws;
				if( app.Renders >= 6 )
					PerfomanceCounter.DoRenderUI( renderer );
			};
			Assert.Equal( 0, app.Run() );
			Assert.Equal( 12, app.Renders );
			Assert.InRange( app.Ticks, 1, 12 );
			Assert.True( app.FPS > 0, "fps" );
			// With equal bounds, the range demands exactly two draws in the FPS-only phase.
			Assert.InRange( fpsDraws, 2, 2 );
			Assert.True( counterDraws > fpsDraws, "counters" );

			// The test shuts down here so it can check the saved configs; Dispose calls Shutdown
			// again afterwards.
			EngineApp.Shutdown();
			Assert.Null( SoundWorld.Instance );
			Assert.True( File.Exists( EngineApp.ConfigName ), "app config" );
			// The engine config lies beside the program's working directory.
			Assert.Contains( Directory.GetFiles( Environment.CurrentDirectory, "*.config", SearchOption.AllDirectories ),
				f => File.GetLastWriteTimeUtc( f ) >= start && File.ReadAllText( f ).Contains( "{" ) );
		}

		[Fact]
		public void ClosingTheWindowEndsRun()
		{
			// With an unreachable frame limit, closing the form on the first Tick is the only way
			// Run can end.
			app.StopAfter = int.MaxValue;
			app.Tick += delegate( float delta ) { app.Form.Close(); };
			Assert.Equal( 0, app.Run() );
			Assert.False( app.Form.Created );
		}

		[Fact]
		public void KeysAndButtonsReachHandlersAndState()
		{
			// Lowercase keysyms equal their ASCII codes, so 'a' presses the A key through the X
			// server and the WinForms key path.
			X11.Send( app.Form, 2, 'a' );
			Assert.Contains( Keys.A, app.KeysDown );
			Assert.True( app.IsKeyPressed( Keys.A ) );
			X11.Send( app.Form, 3, 'a' );
			Assert.Contains( Keys.A, app.KeysUp );
			Assert.False( app.IsKeyPressed( Keys.A ) );

			X11.Send( app.Form, 4, 1 );
			Assert.Equal( MouseButtons.Left, Assert.Single( app.ButtonsDown ) );
			// A left button press also sets the LButton entry of the key state.
			Assert.True( app.IsKeyPressed( Keys.LButton ) );
			X11.Send( app.Form, 5, 1 );
			Assert.False( app.IsButtonPressed( MouseButtons.Left ) );
		}

		[Fact]
		public void RelativeModeHidesAndRecentresTheCursor()
		{
			app.MouseRelativeMode = true;
			// Win32 shows the cursor only while its display counter is zero or more, so a negative
			// count means hidden.
			Assert.True( CursorCount() < 0 );
			Cursor.Position = app.Form.PointToScreen( new System.Drawing.Point( 10, 10 ) );
			// The cursor is placed at client point (10, 10); the next tick reads it and recentres
			// it, which puts the normalised position at the middle of the window.
			app.DoTick();
			Assert.Equal( new Vec2( 0.5f, 0.5f ), app.MousePosition );
			app.MouseRelativeMode = false;
			Assert.True( CursorCount() >= 0 );
		}

		[Fact]
		public void FullScreenVideoModeGoesThroughDisplaySettings()
		{
			X11.Focus( app.Form );
			app.FullScreen = true;
			app.VideoMode = new VideoMode( new Vec2i( 640, 480 ), 32 );
			app.StopAfter = 3;
			bool changed = false;
			// The |= keeps the flag if any of the three frames saw a change.
			app.RenderUI = delegate( GuiRenderer renderer ) { changed |= DisplaySettings.VideoModeChanged; };
			Assert.Equal( 0, app.Run() );
			Assert.True( changed );
		}

		[Fact]
		public void GammaGoesThroughTheGammaRamp()
		{
			// The ramp holds 256 entries each for red, green and blue; entry 128 lies in the red
			// part.
			ushort[] ramp = new ushort[ 768 ];
			app.Gamma = 0.5f;
			GetDeviceGammaRamp( GetDC( IntPtr.Zero ), ramp );
			Assert.Equal( 16512, ramp[ 128 ] );
			app.Gamma = 1;
			GetDeviceGammaRamp( GetDC( IntPtr.Zero ), ramp );
			// At gamma 1 the ramp is the identity, entry i = i * 257, which maps 255 to 65535.
			Assert.Equal( 128 * 257, ramp[ 128 ] );
		}

		// A 512 key code is out of the 512-entry key array: the fault is reported before the array
		// is indexed.
		[Fact]
		public void KeyCode512IsReportedAsFatal()
		{
			TextWriter output = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut( writer );
			try
			{
				// Raise invokes by reflection, so the engine's exception arrives wrapped, and
				// ThrowsAny accepts it whatever its type.
				Assert.ThrowsAny<Exception>( () => app.Raise( app.Form, "OnKeyDown", new KeyEventArgs( (Keys)512 ) ) );
			}
			finally
			{
				Console.SetOut( output );
			}
			Assert.Contains( "Fatal", writer.ToString() );
		}

		// Keys whose codes share bits with Shift (0x10) or Control (0x11) do not release the
		// tracked left Shift and Control keys.
		[Fact]
		public void OtherKeysDoNotReleaseShiftOrControl()
		{
			// Keys.D1 is 0x31, which contains Shift's bit 0x10, and Keys.Q is 0x51, whose AND with
			// 0x11 is 0x11. A release matched by shared bits would therefore clear both tracked
			// keys.
			app.Raise( app.Form, "OnKeyDown", new KeyEventArgs( Keys.LShiftKey ) );
			app.Raise( app.Form, "OnKeyDown", new KeyEventArgs( Keys.LControlKey ) );
			app.Raise( app.Form, "OnKeyUp", new KeyEventArgs( Keys.D1 ) );
			app.Raise( app.Form, "OnKeyUp", new KeyEventArgs( Keys.Q ) );
			Assert.True( app.IsKeyPressed( Keys.LShiftKey ) );
			Assert.True( app.IsKeyPressed( Keys.LControlKey ) );
			Assert.Equal( "D1 Q", string.Join( " ", app.KeysUp ) );
		}

		// A video mode with a zero height makes the window count as invisible, so OnResize does
		// not divide by it.
		[Fact]
		public void ZeroHeightVideoModeIsNotRendered()
		{
			app.FullScreen = true;
			app.VideoMode = new VideoMode( new Vec2i( 800, 0 ), 32 );
			app.Form.ClientSize = new System.Drawing.Size( 800, 600 );
			// The aspect ratio of 1 is a marker: had OnResize updated the camera, it would have
			// overwritten it.
			RendererWorld.Instance.DefaultCamera.AspectRatio = 1;
			app.OnResize();
			Assert.Equal( 1, RendererWorld.Instance.DefaultCamera.AspectRatio );
			// FullScreen is set back before Dispose shuts the app down.
			app.FullScreen = false;
		}
	}
}
