/*
 * Hosts one engine application in a Windows Forms window. Static Init stores the single instance
 * and InitializeInstance resets its state. Create calls CreateWindow, reads renderer and sound
 * settings from config files, starts the renderer and sound worlds, and then calls the subclass
 * hooks. Run pumps window messages and calls OnApplicationIdle until the form closes or exit is
 * set; each idle pass applies any pending video mode change, polls the raw mouse device, ticks
 * sound and logic, and renders a frame. The WindowControl_ handlers keep the key table and mouse
 * button mask that IsKeyPressed and IsButtonPressed read. Shutdown calls Destroy, which tears down
 * sound, GUI, renderer and window, and then writes the render technique back to the engine config
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Engine.Utils;
using Engine.Renderer;
using Engine.MathEx;
using Engine.SoundSystem;
using Engine.Platform;

namespace Engine
{
	/// <summary>
	/// Base class for all application.
	/// </summary>
	public partial class EngineApp
	{
		//GetSystemMetrics index of the number of display monitors
		const int MonitorCountMetric = 80;

		/// <summary>
		/// The single active application. Init asserts it is unset before storing it, and Shutdown
		/// clears it.
		/// </summary>
		static EngineApp instance;
		/// <summary>
		/// Static so it can be set through ConfigName before Init. A null or empty value skips
		/// config loading in InitializeInstance and saving in DestroyAndSaveConfig.
		/// </summary>
		static string configName;
		Config config = new Config();

		// Window parameters.
		bool isCreated;
		/// <summary>
		/// Set by ShouldExit. Run breaks its loop on it, and OnApplicationIdle clears it and closes
		/// the form. While it is set, Deactivate does not restore the desktop video mode.
		/// </summary>
		bool exit;
		/// <summary>
		/// A pending request for OnApplicationIdle to switch the display mode and window style.
		/// VideoMode, FullScreen and the Activated handler set it, and OnApplicationIdle clears it
		/// when it acts.
		/// </summary>
		bool needToSetVideoMode;
		bool fullScreen;
		/// <summary>
		/// Updated only after DisplaySettings.ChangeVideoMode succeeds in full screen; until then
		/// it holds the 800x600 start value.
		/// </summary>
		Vec2i lastFullScreenWindowSize = new Vec2i( 800, 600 );

		Control windowControl;
		Control parentWindowControl;
		string windowTitle;
		bool windowShow;
		/// <summary>
		/// In windowed mode OnResize overwrites its size with the client area, so mouse
		/// normalization and aspect ratio follow the window. In full screen it holds the requested
		/// display mode.
		/// </summary>
		VideoMode videoMode;

		Vec2i defWindowLocation;

		// Time parameters.
		double startTimeSeconds;
		/// <summary>
		/// Time of the last OnTick call. DoTick measures its delta from here, and Create and
		/// OnSystemPause reset it so that time spent starting up or paused is not passed to OnTick.
		/// </summary>
		float lastTickTime;
		/// <summary>
		/// Start time of the latest rendered frame and the gap since the previous frame. Both are
		/// reset by OnSystemPause.
		/// </summary>
		float renderTime;
		float timeStep;

		// FPS counter.
		int fpsFrameCounter;
		/// <summary>
		/// Millisecond time at which the FPS average was last computed. RenderScene recomputes the
		/// average after every batch of 11 rendered frames.
		/// </summary>
		uint lastFPSFrameTimeMilliseconds;
		float fps;
		bool showFPS;

		// Mouse and keyboard states.
		bool showSystemCursor;

		/// <summary>
		/// Relative mode hides the cursor and keeps recentering it at (0.5, 0.5) so that movement
		/// arrives as offsets. The two backups restore cursor position and visibility when the mode
		/// is turned off.
		/// </summary>
		bool mouseRelativeMode;
		Vec2 mouseRelativeModePositionBackup;
		bool showSystemCursorBackup;

		/// <summary>
		/// 512 flags indexed by Keys code, allocated in InitializeInstance. The key handlers write
		/// it and IsKeyPressed reads it.
		/// </summary>
		List<bool> buttonsAndKeysArray;
		/// <summary>
		/// Bitmask of the mouse buttons the window has seen pressed. The MouseDown and MouseUp
		/// handlers maintain it, and KeysAndMouseButtonUpAll clears it.
		/// </summary>
		MouseButtons buttonsPressedAtMouse;

		/// <summary>
		/// When this is true and relative mode is on, movement comes from SystemMouseDevice and the
		/// cursor may be clipped to the window. Otherwise WindowControl_MouseMove derives movement
		/// from the cursor's offset from the center.
		/// </summary>
		static bool useSystemMouseDeviceForRelativeMode;

		GuiRenderer screenGuiRenderer;

		/// <summary>
		/// A value of exactly 1 restores the system gamma ramp instead of setting a new one.
		/// </summary>
		float gamma = 1.0f;

		/// <summary>
		/// Makes RenderScene skip exactly one call, after which the flag clears itself.
		/// </summary>
		bool noRenderNextFrame;
		/// <summary>
		/// Guards RenderScene against re-entry. It is cleared on both the success path and the
		/// failure path.
		/// </summary>
		bool insideRenderScene;

		bool isResourceEditor;
		bool isMapEditor;

		/// <summary>
		/// Created in Create and added under the master channel group. It stays null if
		/// CreateChannelGroup returns null.
		/// </summary>
		ChannelGroup soundDefaultChannelGroup;

		/// <summary>
		/// Wraps RenderScene in OnApplicationIdle. soundTimeCounter wraps SoundWorld.Update in
		/// DoTick.
		/// </summary>
		PerfomanceCounter.TimeCounter renderTimeCounter = new PerfomanceCounter.TimeCounter(
			StringTransforms.DecodeBase64Unicode( "UgBlAG4AZABlAHIA" ), false, new ColorValue( 0, 0, 1 ), 0 );
		PerfomanceCounter.TimeCounter soundTimeCounter = new PerfomanceCounter.TimeCounter(
			StringTransforms.DecodeBase64Unicode( "UwBvAHUAbgBkAA==" ), false, new ColorValue( 1, 1, 1 ), 1 );

		/// <summary>
		/// The counter frequency and start value are captured on the first GetSystemTimeSeconds
		/// call. Every later reading is taken relative to startCounter.
		/// </summary>
		bool performanceFrequencyInitialized;
		long startCounter;
		long counterFrequency;

		/// <summary>
		/// Static, so it outlives a single instance. Create loads it from the renderer block when
		/// the attribute is non-empty, and DestroyAndSaveConfig writes it back.
		/// </summary>
		static string renderTechnique = "";

		/////////////////////////////////////////

		[DllImport( "user32.dll" )]
		static extern int ShowCursor( int bShow );

		/// <summary>
		/// Passing IntPtr.Zero lifts any cursor confinement. ProcessSystemMouseDevice passes the
		/// address of a ClipRectangle instead.
		/// </summary>
		[DllImport( "user32.dll" )]
		static extern int ClipCursor( IntPtr rect );

		/// <summary>
		/// Used with MonitorCountMetric to decide whether cursor clipping is needed.
		/// </summary>
		[DllImport( "user32.dll" )]
		static extern int GetSystemMetrics( int index );

		[DllImport( "Kernel32.dll" )]
		static extern bool QueryPerformanceCounter( ref long perfomanceCounter );

		[DllImport( "Kernel32.dll" )]
		static extern bool QueryPerformanceFrequency( ref long performanceFrequency );

		/// <summary>
		/// The high bit (0x8000) of the result is set while the key is down. The key handlers use
		/// it to tell the left and right Shift and Control keys apart.
		/// </summary>
		[DllImport( "user32.dll" )]
		public static extern short GetKeyState( System.Windows.Forms.Keys keys );

		/////////////////////////////////////////

		struct ClipRectangle
		{
			/// <summary>
			/// The field order matches the Win32 RECT layout, so the struct's address can be passed
			/// directly to ClipCursor.
			/// </summary>
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/////////////////////////////////////////

		public static bool UseSystemMouseDeviceForRelativeMode
		{
			get { return useSystemMouseDeviceForRelativeMode; }
			set { useSystemMouseDeviceForRelativeMode = value; }
		}

		/// <summary>
		/// Initializes a <see cref="EngineApp"/> instance.
		/// </summary>
		public static bool Init( EngineApp overridedObject )
		{
			// Stores the instance before InitializeInstance runs, so Instance is already valid
			// during initialization. If initialization fails, Shutdown runs DestroyAndSaveConfig
			// and clears the instance again.
			Trace.Assert( overridedObject != null );
			Trace.Assert( instance == null );
			instance = overridedObject;

			bool result = instance.InitializeInstance();
			if( !result )
				Shutdown();

			return result;
		}

		/// <summary>
		/// Destroy a <see cref="EngineApp"/> instance.
		/// </summary>
		public static void Shutdown()
		{
			// Does nothing when no instance exists. Otherwise the instance is destroyed and its
			// config saved before the static reference is cleared.
			if( instance != null )
			{
				instance.DestroyAndSaveConfig();
				instance = null;
			}
		}

		/// <summary>
		/// Returns the <see cref="EngineApp"/> instance.
		/// </summary>
		public static EngineApp Instance
		{
			get { return instance; }
		}

		/////////////////////////////////////////

		string GetAutoTextureFiltering()
		{
			// The default is the same string that ApplyTextureFiltering maps to Trilinear. GeForce
			// GPUs at GF8 or later get anisotropy level 2, and GF9 or later get 4; Radeon GPUs
			// follow the same rule with R800 and R900. For example, a Radeon reporting R900
			// formats the anisotropic template with 4. The output must have the shape that
			// ApplyTextureFiltering parses.
			string text = StringTransforms.DecodeBase64Unicode( "VAByAGkAbABpAG4AZQBhAHIA" );

			if( RenderSystem.Instance.GPUIsGeForce() )
			{
				if( RenderSystem.Instance.GPUCodeName >= GPUCodeNames.GF8 )
				{
					int anisotropy = 2;
					if( RenderSystem.Instance.GPUCodeName >= GPUCodeNames.GF9 )
						anisotropy = 4;

					text = string.Format( StringTransforms.DecodeBase64Unicode( "QQBuAGkAcwBvAHQAcgBvAHAAaQBjACAAewAwAH0AeAA=" ), anisotropy );
				}
			}

			if( RenderSystem.Instance.GPUIsRadeon() )
			{
				if( RenderSystem.Instance.GPUCodeName >= GPUCodeNames.R800 )
				{
					int anisotropy = 2;
					if( RenderSystem.Instance.GPUCodeName >= GPUCodeNames.R900 )
						anisotropy = 4;

					text = string.Format( StringTransforms.DecodeBase64Unicode( "QQBuAGkAcwBvAHQAcgBvAHAAaQBjACAAewAwAH0AeAA=" ), anisotropy );
				}
			}

			return text;
		}

		void ApplyTextureFiltering( string value )
		{
			// The comparisons ignore case. A value that matches none of the three checks leaves
			// the default texture filtering unchanged.
			if( string.Compare( value, StringTransforms.DecodeBase64Unicode( "QgBpAGwAaQBuAGUAYQByAA==" ), true ) == 0 )
				MaterialManager.Instance.SetDefaultTextureFiltering( TextureFilterOptions.Bilinear );

			if( string.Compare( value, StringTransforms.DecodeBase64Unicode( "VAByAGkAbABpAG4AZQBhAHIA" ), true ) == 0 )
				MaterialManager.Instance.SetDefaultTextureFiltering( TextureFilterOptions.Trilinear );

			if( value.ToLower().Contains( StringTransforms.DecodeBase64Unicode( "YQBuAGkAcwBvAHQAcgBvAHAAaQBjAA==" ) ) )
			{
				MaterialManager.Instance.SetDefaultTextureFiltering( TextureFilterOptions.Anisotropic );

				// The anisotropy level is read by dropping the first 12 characters and the final
				// character, then parsing the rest; for example, a 14-character value leaves only
				// the character at index 12. A value of a different shape makes Substring or
				// int.Parse throw.
				string anisotropicValue = value.Substring( 12 );
				anisotropicValue = anisotropicValue.Substring( 0, anisotropicValue.Length - 1 );
				MaterialManager.Instance.DefaultAnisotropy = int.Parse( anisotropicValue );
			}
		}

		/// <summary>
		/// Creates a <see cref="EngineApp"/> instance.
		/// </summary>
		public bool Create()
		{
			// The steps depend on each other in order. The window must exist before the renderer
			// receives its handle. The renderer world must be running before GPU-based filtering,
			// RendererAddition and the GUI renderer. Sound needs a window handle. The subclass
			// hooks run last, when every subsystem is up.
			Trace.Assert( !isCreated );

			if( !CreateWindow() )
				return false;

			RendererWorld.ColorDepth = videoMode.ColorDepth;
			RendererWorld.ExternalWindowHandle = WindowControl.Handle;

			// These are the values used when the config file or a given attribute is absent. Empty
			// system names are filled in from the definition files further down.
			string renderSystemName = "";
			RenderSystem.MaxPixelShaders maxPixelShaders = default( RenderSystem.MaxPixelShaders );
			RenderSystem.MaxVertexShaders maxVertexShaders = default( RenderSystem.MaxVertexShaders );
			string soundSystemName = "";
			TextBlock rendererBlock = null;
			TextBlock configBlock = null;
			bool needSaveConfig = false;

			//load engine config
			{
				string error;
				// Reads the user config from a real file. A null result leaves every default in
				// place. Enum.Parse and int.Parse throw on malformed values, so a bad attribute
				// ends Create with an exception.
				configBlock = TextBlockUtils.LoadFromRealFile(
					StringTransforms.DecodeBase64Unicode( "QwBvAG4AZgBpAGcAcwAvAEUAbgBnAGkAbgBlAC4AYwBvAG4AZgBpAGcA" ), out error );
				if( configBlock != null )
				{
					rendererBlock = configBlock.FindChild( StringTransforms.DecodeBase64Unicode( "UgBlAG4AZABlAHIAZQByAA==" ) );
					if( rendererBlock != null )
					{
						renderSystemName = rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "cgBlAG4AZABlAHIAUwB5AHMAdABlAG0ATgBhAG0AZQA=" ) );

						if( rendererBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "bQBhAHgAUABpAHgAZQBsAFMAaABhAGQAZQByAHMA" ) ) )
							maxPixelShaders = (RenderSystem.MaxPixelShaders)Enum.Parse( typeof( RenderSystem.MaxPixelShaders ),
								rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "bQBhAHgAUABpAHgAZQBsAFMAaABhAGQAZQByAHMA" ) ) );

						if( rendererBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "bQBhAHgAVgBlAHIAdABlAHgAUwBoAGEAZABlAHIAcwA=" ) ) )
							maxVertexShaders = (RenderSystem.MaxVertexShaders)Enum.Parse( typeof( RenderSystem.MaxVertexShaders ),
								rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "bQBhAHgAVgBlAHIAdABlAHgAUwBoAGEAZABlAHIAcwA=" ) ) );

						if( rendererBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "ZgB1AGwAbABTAGMAcgBlAGUAbgBBAG4AdABpAGEAbABpAGEAcwBpAG4AZwA=" ) ) )
							RendererWorld.FullScreenAntialiasing = int.Parse(
								rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "ZgB1AGwAbABTAGMAcgBlAGUAbgBBAG4AdABpAGEAbABpAGEAcwBpAG4AZwA=" ) ) );

						// The technique is taken only from a non-empty attribute, so an empty
						// entry keeps the current static value.
						if( rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "cgBlAG4AZABlAHIAVABlAGMAaABuAGkAcQB1AGUA" ) ) != "" )
							RenderTechnique = rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "cgBlAG4AZABlAHIAVABlAGMAaABuAGkAcQB1AGUA" ) );
					}

					TextBlock soundBlock = configBlock.FindChild( StringTransforms.DecodeBase64Unicode( "UwBvAHUAbgBkAFMAeQBzAHQAZQBtAA==" ) );
					if( soundBlock != null )
						soundSystemName = soundBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "cwBvAHUAbgBkAFMAeQBzAHQAZQBtAE4AYQBtAGUA" ) );
				}
			}

			//default render system
			if( string.IsNullOrEmpty( renderSystemName ) )
			{
				// Falls back to a virtual definition file for the render system name when the user
				// config gave none.
				TextBlock block = TextBlockUtils.LoadFromVirtualFile(
					StringTransforms.DecodeBase64Unicode( "RABlAGYAaQBuAGkAdABpAG8AbgBzAC8AUgBlAG4AZABlAHIAZQByAC4AYwBvAG4AZgBpAGcA" ) );
				if( block != null )
					renderSystemName = block.GetAttribute( StringTransforms.DecodeBase64Unicode( "ZABlAGYAYQB1AGwAdABSAGUAbgBkAGUAcgBTAHkAcwB0AGUAbQBOAGEAbQBlAA==" ) );
			}

			//create renderer
			bool rendererFullScreen = FullScreen;
			// With a debugger attached the renderer always starts windowed, while the FullScreen
			// flag itself is left unchanged.
			if( Debugger.IsAttached )
				rendererFullScreen = false;

			if( !RendererWorld._Init( renderSystemName, rendererFullScreen, maxPixelShaders, maxVertexShaders ) )
				return false;

			//texture filtering
			bool filteringApplied = false;
			// An explicit filtering attribute takes priority. Otherwise the GPU-based choice is
			// applied and written into the renderer block, creating the block, and the whole tree
			// if needed, so that the next start reads the stored value back.
			if( rendererBlock != null )
			{
				if( rendererBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "ZgBpAGwAdAByAGEAdABpAG8AbgA=" ) ) )
				{
					string filtering = rendererBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "ZgBpAGwAdAByAGEAdABpAG8AbgA=" ) );
					ApplyTextureFiltering( filtering );
					filteringApplied = true;
				}
			}

			if( !filteringApplied )
			{
				string filtering = GetAutoTextureFiltering();
				ApplyTextureFiltering( filtering );

				if( rendererBlock == null )
				{
					if( configBlock == null )
						configBlock = new TextBlock();
					rendererBlock = configBlock.AddChild( StringTransforms.DecodeBase64Unicode( "UgBlAG4AZABlAHIAZQByAA==" ) );
				}
				rendererBlock.SetAttribute( StringTransforms.DecodeBase64Unicode( "ZgBpAGwAdAByAGEAdABpAG8AbgA=" ), filtering );

				needSaveConfig = true;
			}

			// Saving here is best effort: any write error is swallowed and startup continues.
			if( needSaveConfig && configBlock != null )
			{
				try
				{
					using( StreamWriter writer = new StreamWriter(
						StringTransforms.DecodeBase64Unicode( "QwBvAG4AZgBpAGcAcwAvAEUAbgBnAGkAbgBlAC4AYwBvAG4AZgBpAGcA" ) ) )
						writer.Write( configBlock.DumpToString() );
				}
				catch { }
			}

			// Hook for subclasses. It runs once the renderer world exists and before
			// RendererAddition and the screen GUI renderer are created.
			_OnAfterRendererWorldInit();

			// create renderer addition
			if( !RendererAddition.Init( IsResourceEditor || IsMapEditor ) )
				return false;

			// Seeds RendererAddition with the current time; RenderScene refreshes this value on
			// every frame.
			RendererAddition.Time = Time;
			RendererWorld.Instance._PostInitRendererAddition();

			// create screen gui renderer
			screenGuiRenderer = new GuiRenderer( true );

			// create sound
			{
				// Defaults to 16 real channels each for 2D and 3D unless the sound definition file
				// overrides them. That file's sound system name is used only when the user config
				// left it empty.
				int maxReal2DChannels = 16;
				int maxReal3DChannels = 16;

				TextBlock soundConfigBlock = TextBlockUtils.LoadFromVirtualFile(
					StringTransforms.DecodeBase64Unicode( "RABlAGYAaQBuAGkAdABpAG8AbgBzAC8AUwBvAHUAbgBkAFMAeQBzAHQAZQBtAC4AYwBvAG4AZgBpAGcA" ) );
				if( soundConfigBlock != null )
				{
					if( soundSystemName == "" )
						soundSystemName = soundConfigBlock.GetAttribute( StringTransforms.DecodeBase64Unicode( "ZABlAGYAYQB1AGwAdABTAG8AdQBuAGQAUwB5AHMAdABlAG0ATgBhAG0AZQA=" ) );

					if( soundConfigBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "bQBhAHgAUgBlAGEAbAAyAEQAQwBoAGEAbgBuAGUAbABzAA==" ) ) )
						maxReal2DChannels = int.Parse( soundConfigBlock.GetAttribute(
							StringTransforms.DecodeBase64Unicode( "bQBhAHgAUgBlAGEAbAAyAEQAQwBoAGEAbgBuAGUAbABzAA==" ) ) );

					if( soundConfigBlock.IsAttributeExist( StringTransforms.DecodeBase64Unicode( "bQBhAHgAUgBlAGEAbAAzAEQAQwBoAGEAbgBuAGUAbABzAA==" ) ) )
						maxReal3DChannels = int.Parse( soundConfigBlock.GetAttribute(
							StringTransforms.DecodeBase64Unicode( "bQBhAHgAUgBlAGEAbAAzAEQAQwBoAGEAbgBuAGUAbABzAA==" ) ) );
				}

				// Sound attaches to the parent window when the engine is hosted inside another
				// control, and to its own window otherwise.
				IntPtr soundWindowHandle;
				if( ParentWindowControl != null )
					soundWindowHandle = ParentWindowControl.Handle;
				else
					soundWindowHandle = windowControl.Handle;

				SoundWorld.Init( soundSystemName, soundWindowHandle, maxReal2DChannels, maxReal3DChannels );

				// If CreateChannelGroup returns null, no default group is added and
				// DefaultSoundChannelGroup returns null.
				soundDefaultChannelGroup = SoundWorld.Instance.CreateChannelGroup();
				if( soundDefaultChannelGroup != null )
					SoundWorld.Instance.MasterChannelGroup.AddGroup( soundDefaultChannelGroup );
			}

			// Starts the first FPS interval now, so the first average excludes startup time.
			lastFPSFrameTimeMilliseconds = (uint)( Time * 1000.0f );

			// call logic method
			ShowSystemCursor = true;
			// The cursor is made visible before the initialization assembly and OnCreate run. If
			// either fails, Create returns false with isCreated still false.
			if( !CallEngineInitialization() )
				return false;
			if( !OnCreate() )
				return false;

			// isCreated must be set before OnResize, which returns early otherwise, so this first
			// resize sets the camera aspect ratio and the viewport size.
			isCreated = true;

			OnResize();

			// Resets the tick clock so the first OnTick delta does not include startup time.
			lastTickTime = Time;

			return true;
		}

		/// <summary>
		/// Run entire application.
		/// </summary>
		public int Run()
		{
			// Requires a successful Create and a window that is a Form. Each pass pumps messages
			// with Application.DoEvents and then runs one idle frame if the form is visible and
			// not minimized; otherwise it sleeps 100 ms. When the loop ends, the system gamma ramp
			// is restored.
			Trace.Assert( isCreated );
			Trace.Assert( windowControl is Form );

			Form form = (Form)windowControl;

			while( form.Created )
			{
				if( exit )
					break;

				Application.DoEvents();

				if( form.Visible && form.WindowState != FormWindowState.Minimized )
					OnApplicationIdle( null, null );
				else
					Thread.Sleep( 100 );
			}

			Gamma = 1;

			return 0;
		}

		/// <summary>
		/// End running.
		/// </summary>
		public void ShouldExit()
		{
			// Only sets a flag. Run, or the next OnApplicationIdle pass, acts on it.
			exit = true;
		}

		/// <summary>
		/// Destroy a <see cref="EngineApp"/>.
		/// </summary>
		public void Destroy()
		{
			// Releases cursor clipping and lets the subclass clean up while every subsystem still
			// exists. It then shuts down sound, the GUI renderer, RendererAddition and the
			// renderer world, and the window last. Finally it restores gamma and marks the
			// application as not created.
			if( useSystemMouseDeviceForRelativeMode )
				ClipCursor( IntPtr.Zero );

			OnDestroy();

			SoundWorld.Shutdown();

			if( screenGuiRenderer != null )
			{
				screenGuiRenderer.Dispose();
				screenGuiRenderer = null;
			}

			RendererAddition.Shutdown();
			RendererWorld._Shutdown();

			DestroyApplicationWindow();

			Gamma = 1.0f;

			isCreated = false;
		}

		/// <summary>
		/// Specifies widget to use for window rendering.
		/// </summary>
		public Control WindowControl
		{
			get { return windowControl; }
			set
			{
				// The window control can be assigned only once.
				Trace.Assert( windowControl == null );
				windowControl = value;
			}
		}

		public Control ParentWindowControl
		{
			get { return parentWindowControl; }
			set
			{
				// The assert requires the parent control to be set before WindowControl is
				// assigned.
				Trace.Assert( windowControl == null );
				parentWindowControl = value;
			}
		}

		/// <summary>
		/// Window title for desktop mode.
		/// </summary>
		public string WindowTitle
		{
			get { return windowTitle; }
			set
			{
				// The title is stored even before a window exists, and it is applied to the
				// control only when one is present.
				windowTitle = value;
				if( WindowControl == null )
					return;
				WindowControl.Text = windowTitle;
			}
		}

		/// <summary>
		/// Enable window show. Use this function to postpone renderer and scene initialization.
		/// </summary>
		public bool WindowShow
		{
			get { return windowShow; }
			set
			{
				// Hiding the window also lifts cursor clipping. While this flag is false, DoTick
				// and OnApplicationIdle return without doing anything.
				windowShow = value;
				if( WindowControl == null )
					return;

				if( windowShow )
					WindowControl.Show();
				else
				{
					if( useSystemMouseDeviceForRelativeMode )
						ClipCursor( IntPtr.Zero );
					WindowControl.Hide();
				}
			}
		}

		public VideoMode VideoMode
		{
			get { return videoMode; }
			set
			{
				// Resizes the control immediately. The display mode change itself is deferred to
				// OnApplicationIdle, and it is requested only in full screen after Create.
				videoMode = value;

				if( WindowControl != null )
					WindowControl.Size = new System.Drawing.Size( value.Size.X, value.Size.Y );

				if( isCreated && fullScreen )
					needToSetVideoMode = true;
			}
		}

		/// <summary>
		/// Modify gamma of window, for desktop mode.
		/// </summary>
		public float Gamma
		{
			get { return gamma; }
			set
			{
				// Exactly 1.0 restores the original ramp; any other value sets a new ramp.
				gamma = value;

				if( gamma != 1.0f )
					GammaRamp.SetGamma( gamma );
				else
					GammaRamp.RestoreGamma();
			}
		}

		/// <summary>
		/// Current real time of the application.
		/// </summary>
		public float Time
		{
			// Seconds since InitializeInstance captured startTimeSeconds, read from the
			// high-resolution counter and narrowed to float.
			get { return (float)( GetSystemTimeSeconds() - startTimeSeconds ); }
		}

		/// <summary>
		/// Returns whether the window visible now.
		/// </summary>
		bool IsWindowVisible()
		{
			// A window counts as not visible if it is hidden, minimized, or under 2 pixels in
			// either dimension of the form client area, the control or the video mode. For
			// example, a 1x600 client area returns false. This check keeps rendering and OnResize
			// away from degenerate sizes.
			if( !WindowShow )
				return false;
			if( !windowControl.Visible )
				return false;

			Form form = windowControl as Form;
			if( form != null )
			{
				if( form.WindowState == FormWindowState.Minimized )
					return false;
				if( form.ClientRectangle.Width < 2 || form.ClientRectangle.Height < 2 )
					return false;
			}

			if( windowControl.Size.Width < 2 || windowControl.Size.Height < 2 )
				return false;

			if( videoMode.Size.X < 2 || videoMode.Size.Y < 2 )
				return false;

			return true;
		}

		/// <summary>
		/// Render one frame.
		/// </summary>
		public void RenderScene()
		{
			// A pending skip is consumed before any other check, so it swallows exactly the next
			// call even if the device is lost or the window is hidden.
			if( NoRenderNextFrame )
			{
				NoRenderNextFrame = false;
				return;
			}

			if( RenderSystem.Instance.IsDeviceLostByTestCooperativeLevel() )
				return;

			if( !IsWindowVisible() )
				return;

			if( insideRenderScene )
				return;
			insideRenderScene = true;

			//set time parameters to the renderer
			RendererAddition.Time = Time;

			// timeStep is the gap between consecutive rendered frames, not between ticks. For
			// example, frames at 2.00 and 2.02 give 0.02.
			float lastRenderTime = renderTime;
			renderTime = Time;
			timeStep = renderTime - lastRenderTime;

			Log._FlushCachedLog();

			// The subclass queues its scene and UI work first, then the FPS text is added on top,
			// and only after that is the frame rendered.
			OnRender();
			OnRenderUI( screenGuiRenderer );

			//draw fps
			if( ShowFPS )
			{
				// The FPS text is drawn twice: in black at a small offset as a shadow, then in
				// white on top, using screen-relative coordinates.
				Vec2 position = new Vec2( 0.005f, 0.005f );
				Vec2 shadowOffset = new Vec2( 0.001f, 0.001f );
				string text = FPS.ToString( StringTransforms.DecodeBase64Unicode( "RgAyAA==" ) );

				screenGuiRenderer.AddText( text, position + shadowOffset,
					HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 0, 0, 0 ), new Rect( 0, 0, 1, 1 ), false );
				screenGuiRenderer.AddText( text, position,
					HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 1, 1, 1 ), new Rect( 0, 0, 1, 1 ), false );
			}

			// render current frame
			if( !RendererWorld.Instance._RenderOneFrame( Time ) )
			{
				// A failed frame is not counted toward FPS, and the re-entry flag is cleared
				// before returning.
				Log.Error( StringTransforms.DecodeBase64Unicode(
					"UgBlAG4AZABlAHIAZQByAFcAbwByAGwAZAA6ACAAUgBlAG4AZABlAHIATwBuAGUARgByAGEAbQBlACAAZgBhAGkAbABlAGQA" ) );
				insideRenderScene = false;
				return;
			}

			// calculate FPS
			fpsFrameCounter++;
			// Averages over 11 frames. For example, 11 frames in 220 ms gives 11 * 1000 / 220 = 50
			// FPS.
			if( fpsFrameCounter > 10 )
			{
				uint millisecondsNow = (uint)( Time * 1000.0f );
				fps = ( fpsFrameCounter * 1000.0f ) /
					( (float)millisecondsNow - (float)lastFPSFrameTimeMilliseconds );
				lastFPSFrameTimeMilliseconds = millisecondsNow;
				fpsFrameCounter = 0;
			}

			insideRenderScene = false;
		}

		/// <summary>
		/// Time for latest frame is rendered.
		/// </summary>
		public float RenderTime
		{
			get { return renderTime; }
		}

		/// <summary>
		/// Time elapsed since rendering of last frame.
		/// </summary>
		public float RenderTimeStep
		{
			get { return timeStep; }
		}

		/// <summary>
		/// Returns average FPS.
		/// </summary>
		public float FPS
		{
			get { return fps; }
		}

		/// <summary>
		/// Returns state of show FPS.
		/// </summary>
		public bool ShowFPS
		{
			get { return showFPS; }
			set { showFPS = value; }
		}

		/// <summary>
		/// Enable system cursor.
		/// </summary>
		public bool ShowSystemCursor
		{
			get { return showSystemCursor; }
			set
			{
				// Win32 keeps a display counter for the cursor, so a single call may not change
				// its visibility. The loops call ShowCursor until the counter is zero or above
				// (shown) or below zero (hidden), whatever earlier calls left it at.
				showSystemCursor = value;
				if( showSystemCursor )
				{
					while( ShowCursor( 1 ) < 0 ) { }
				}
				else
				{
					while( ShowCursor( 0 ) >= 0 ) { }
				}
			}
		}

		public Vec2 MousePosition
		{
			get
			{
				// Returns the cursor in 0..1 window coordinates; in full screen, screen
				// coordinates are used directly. The divisor is rounded down to an even size, so
				// in an 801-wide mode x = 400 becomes 400 / 800 = 0.5.
				if( WindowControl == null )
					return Vec2.Zero;

				System.Drawing.Point position = System.Windows.Forms.Cursor.Position;
				if( !fullScreen )
					position = WindowControl.PointToClient( position );

				return new Vec2(
					(float)position.X / ( videoMode.Size.X - videoMode.Size.X % 2 ),
					(float)position.Y / ( videoMode.Size.Y - videoMode.Size.Y % 2 ) );
			}
			set
			{
				// Converts back using the unrounded size and always maps through PointToScreen.
				if( WindowControl == null )
					return;
				System.Drawing.Point position = new System.Drawing.Point( (int)( value.X * videoMode.Size.X ), (int)( value.Y * videoMode.Size.Y ) );
				System.Windows.Forms.Cursor.Position = WindowControl.PointToScreen( position );
			}
		}

		public bool MouseRelativeMode
		{
			get { return mouseRelativeMode; }
			set
			{
				// Entering relative mode saves the cursor position and visibility, hides the
				// cursor and centers it. SystemMouseDevice is polled once and the result is
				// discarded.
				if( mouseRelativeMode == value )
					return;

				if( value )
				{
					mouseRelativeModePositionBackup = MousePosition;
					showSystemCursorBackup = ShowSystemCursor;

					ShowSystemCursor = false;
					MousePosition = new Vec2( 0.5f, 0.5f );

					if( SystemMouseDevice.Instance != null )
						SystemMouseDevice.Instance.GetState();
				}
				else
				{
					// Leaving relative mode lifts clipping and then restores the saved position
					// and cursor visibility.
					if( useSystemMouseDeviceForRelativeMode )
						ClipCursor( IntPtr.Zero );

					MousePosition = mouseRelativeModePositionBackup;
					ShowSystemCursor = showSystemCursorBackup;
				}

				// The flag is updated last, so the MousePosition and ShowSystemCursor calls above
				// still run under the old mode.
				mouseRelativeMode = value;
			}
		}

		public bool IsButtonPressed( MouseButtons button )
		{
			// Returns true if any bit of button is in the mask. A combined mask returns true when
			// any one of its buttons is held.
			return ( buttonsPressedAtMouse & button ) != 0;
		}

		public bool IsKeyPressed( Keys key )
		{
			// Modifier keys are read live from Control.ModifierKeys, and mouse codes come from the
			// button mask. Every other code is read from the key table and must be below 512.
			switch( key )
			{
			case Keys.Shift:
			case Keys.Control:
			case Keys.Alt:
				return ( Control.ModifierKeys & key ) != 0;
			case Keys.LButton: return IsButtonPressed( MouseButtons.Left );
			case Keys.RButton: return IsButtonPressed( MouseButtons.Right );
			case Keys.MButton: return IsButtonPressed( MouseButtons.Middle );
			case Keys.XButton1: return IsButtonPressed( MouseButtons.XButton1 );
			case Keys.XButton2: return IsButtonPressed( MouseButtons.XButton2 );
			}

			int i = (int)key;
			Trace.Assert( i >= 0 && i < 512 );
			return buttonsAndKeysArray[ i ];
		}

		public void KeysAndMouseButtonUpAll()
		{
			// Sends a synthetic key-up through the normal handler for each held key, so subclasses
			// receive OnKeyUp and the left and right Shift and Control states are reconciled. Each
			// held mouse button is then released with OnMouseUp. OnSystemPause calls this so that
			// no key stays recorded as down across a pause.
			for( int n = 0; n < 512; n++ )
			{
				if( buttonsAndKeysArray[ n ] )
					WindowControl_KeyUp( null, new KeyEventArgs( (Keys)n ) );
			}

			//for mouse
			if( IsButtonPressed( MouseButtons.Left ) )
			{
				buttonsPressedAtMouse &= ~MouseButtons.Left;
				OnMouseUp( MouseButtons.Left );
			}
			if( IsButtonPressed( MouseButtons.Middle ) )
			{
				buttonsPressedAtMouse &= ~MouseButtons.Middle;
				OnMouseUp( MouseButtons.Middle );
			}
			if( IsButtonPressed( MouseButtons.Right ) )
			{
				buttonsPressedAtMouse &= ~MouseButtons.Right;
				OnMouseUp( MouseButtons.Right );
			}
			if( IsButtonPressed( MouseButtons.XButton1 ) )
			{
				buttonsPressedAtMouse &= ~MouseButtons.XButton1;
				OnMouseUp( MouseButtons.XButton1 );
			}
			if( IsButtonPressed( MouseButtons.XButton2 ) )
			{
				buttonsPressedAtMouse &= ~MouseButtons.XButton2;
				OnMouseUp( MouseButtons.XButton2 );
			}
		}

		/// <summary>
		/// Logic of application creation.
		/// </summary>
		protected virtual bool OnCreate()
		{
			// Returning false makes Create fail after the engine subsystems are already running.
			return true;
		}

		/// <summary>
		/// Logic of application destroying.
		/// </summary>
		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// Raised at each tick.
		/// </summary>
		public event TickDelegate Tick;

		protected virtual void OnTick( float delta )
		{
			// Every Tick subscriber receives the same delta. An override that skips the base call
			// stops the event from firing.
			if( Tick != null )
				Tick( delta );
		}

		/// <summary>
		/// Logic the application pause or resume.
		/// </summary>
		protected virtual void OnSystemPause( bool pause )
		{
			// reset render time
			renderTime = Time;
			// Also resets the tick clock, so time spent paused never appears as a tick delta or
			// frame delta.
			timeStep = 0;
			lastTickTime = Time;

			// Before Create finishes, only the clocks are reset. Afterwards the master sound group
			// is paused or resumed and all input is released.
			if( isCreated )
			{
				if( SoundWorld.Instance.MasterChannelGroup != null )
					SoundWorld.Instance.MasterChannelGroup.Pause = pause;

				KeysAndMouseButtonUpAll();
			}
		}

		/// <summary>
		/// Logic of closing requests.
		/// </summary>
		protected virtual bool OnClose()
		{
			return true;
		}

		public virtual void OnResize()
		{
			// In windowed mode the video mode size follows the client area; in full screen it
			// keeps the requested mode.
			Trace.Assert( WindowControl != null );

			if( !isCreated )
				return;

			if( !fullScreen )
			{
				Vec2i size = new Vec2i( WindowControl.ClientRectangle.Width, WindowControl.ClientRectangle.Height );
				videoMode = new VideoMode( size, videoMode.ColorDepth );
			}

			// Skips minimized or tiny windows; the minimum size of 2 also keeps the height used
			// for the aspect ratio above zero.
			if( !IsWindowVisible() )
				return;

			// The aspect ratio is width divided by height; for example, 1280x720 gives about 1.78.
			RendererWorld.Instance.DefaultCamera.AspectRatio = (float)videoMode.Size.X / videoMode.Size.Y;

			//set new size for viewport
			RendererWorld.Instance.RenderWindow._WindowMovedOrResized( FullScreen, videoMode.Size );
		}

		protected virtual void OnRender()
		{
		}

		protected virtual void OnRenderUI( GuiRenderer renderer )
		{
		}

		/// <summary>
		/// Logic of pressing key.
		/// </summary>
		protected virtual bool OnKeyDown( KeyEventArgs e )
		{
			// Returning true marks the Windows Forms key event as handled.
			return false;
		}

		/// <summary>
		/// Logic of pressing and releasing key.
		/// </summary>
		protected virtual bool OnKeyPress( KeyPressEventArgs e )
		{
			return false;
		}

		/// <summary>
		/// Logic of releasing key.
		/// </summary>
		protected virtual bool OnKeyUp( KeyEventArgs e )
		{
			return false;
		}

		/// <summary>
		/// Logic of pressing mouse button.
		/// </summary>
		protected virtual bool OnMouseDown( MouseButtons button )
		{
			return false;
		}

		/// <summary>
		/// Logic of releasing mouse button.
		/// </summary>
		protected virtual bool OnMouseUp( MouseButtons button )
		{
			return false;
		}

		/// <summary>
		/// Logic of double click of mouse button.
		/// </summary>
		protected virtual bool OnMouseDoubleClick( MouseButtons button )
		{
			return false;
		}

		/// <summary>
		/// Logic of mouse move.
		/// </summary>
		protected virtual void OnMouseMove( Vec2 mouse )
		{
		}

		/// <summary>
		/// Logic of wheel of mouse.
		/// </summary>
		protected virtual bool OnMouseWheel( int delta )
		{
			return false;
		}

		double GetSystemTimeSeconds()
		{
			// The first call stores the frequency and start counter. Every call returns (counter -
			// start) / frequency; for example, 25,000,000 ticks at 10,000,000 per second gives 2.5
			// s. The first call comes from InitializeInstance, so startTimeSeconds is close to
			// zero.
			if( !performanceFrequencyInitialized )
			{
				QueryPerformanceFrequency( ref counterFrequency );
				QueryPerformanceCounter( ref startCounter );
				performanceFrequencyInitialized = true;
			}

			long counter = 0;
			QueryPerformanceCounter( ref counter );

			double ticks = counter - startCounter;
			return ticks / counterFrequency;
		}

		bool InitializeInstance()
		{
			// Sets a fixed culture on the calling thread for parsing and formatting, and restricts
			// the process to the first CPU with affinity mask 1.
			Thread.CurrentThread.CurrentCulture = new CultureInfo( StringTransforms.DecodeBase64Unicode( "ZQBuAC0AVQBTAA==" ) );
			Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)1;

			isCreated = false;
			fullScreen = false;
			lastTickTime = 0;
			// Defaults: windowed, 800x600 at 32-bit colour, and shown.
			videoMode = new VideoMode( new Vec2i( 800, 600 ), 32 );
			defWindowLocation = new Vec2i( -1, -1 );
			windowTitle = StringTransforms.DecodeBase64Unicode( "RQBuAGcAaQBuAGUAIABBAHAAcABsAGkAYwBhAHQAaQBvAG4A" );
			windowShow = true;

			startTimeSeconds = GetSystemTimeSeconds();
			renderTime = 0;
			timeStep = 0;
			fpsFrameCounter = 0;
			lastFPSFrameTimeMilliseconds = (uint)startTimeSeconds;
			fps = 0;
			showFPS = false;

			// Allocates the 512 key flags before any window event can index them.
			buttonsAndKeysArray = new List<bool>();
			for( int n = 0; n < 512; n++ )
				buttonsAndKeysArray.Add( false );

			mouseRelativeMode = false;
			mouseRelativeModePositionBackup = Vec2.Zero;
			showSystemCursorBackup = false;

			// The config is loaded only when ConfigName was set before Init. A failed load makes
			// Init fail and run Shutdown.
			if( !string.IsNullOrEmpty( configName ) )
			{
				if( !config.Init( configName ) )
					return false;
			}

			return true;
		}

		void DestroyAndSaveConfig()
		{
			// Destroys the application first, then saves the named config. It then reloads the
			// engine config file that Create reads, sets the render technique in its renderer
			// block and writes the file back, keeping the file's other content. The directory is
			// created if needed, and any write error becomes a warning.
			Destroy();

			if( !string.IsNullOrEmpty( configName ) )
				config.Save();

			string fileName = StringTransforms.DecodeBase64Unicode( "QwBvAG4AZgBpAGcAcwAvAEUAbgBnAGkAbgBlAC4AYwBvAG4AZgBpAGcA" );
			string error;
			TextBlock block = TextBlockUtils.LoadFromRealFile( fileName, out error );
			if( block == null )
				block = new TextBlock();

			TextBlock rendererBlock = block.FindChild( StringTransforms.DecodeBase64Unicode( "UgBlAG4AZABlAHIAZQByAA==" ) );
			if( rendererBlock == null )
				rendererBlock = block.AddChild( StringTransforms.DecodeBase64Unicode( "UgBlAG4AZABlAHIAZQByAA==" ) );

			rendererBlock.SetAttribute( StringTransforms.DecodeBase64Unicode( "cgBlAG4AZABlAHIAVABlAGMAaABuAGkAcQB1AGUA" ), RenderTechnique );

			try
			{
				string directory = Path.GetDirectoryName( fileName );
				// Path.GetDirectoryName returns an empty string for a bare file name, and then no
				// directory is needed.
				if( directory != "" && !Directory.Exists( directory ) )
					Directory.CreateDirectory( directory );

				using( StreamWriter writer = new StreamWriter( fileName ) )
					writer.Write( block.DumpToString() );
			}
			catch
			{
				Log.Warning( StringTransforms.DecodeBase64Unicode( "RgBpAGwAZQAgAHMAYQB2AGUAIABmAGEAaQBsAGUAZAAgACIAewAwAH0AIgAuAA==" ), fileName );
			}
		}

		void OnApplicationIdle( object sender, EventArgs e )
		{
			// A pending exit closes the form and ends this pass, and the flag is cleared so the
			// exit is handled once. If the window control is not a Form, the flag is only cleared
			// and the pass continues.
			if( exit )
			{
				exit = false;
				Form form = WindowControl as Form;
				if( form != null )
				{
					form.Close();
					return;
				}
			}

			// In full screen, nothing happens while another form is active.
			if( fullScreen )
			{
				Form form = WindowControl as Form;
				if( form != null && Form.ActiveForm != form )
					return;
			}

			if( !WindowShow || !isCreated )
				return;

			// A pending mode change uses a whole pass: pause, switch or restore the display mode,
			// set a borderless or sizable style, resize, then resume. If the full-screen switch
			// fails, the flag is already cleared, so the switch is not retried until something
			// sets the flag again.
			if( needToSetVideoMode )
			{
				needToSetVideoMode = false;

				OnSystemPause( true );

				if( fullScreen )
				{
					if( !DisplaySettings.ChangeVideoMode( videoMode ) )
					{
						OnSystemPause( false );
						return;
					}
					lastFullScreenWindowSize = videoMode.Size;
				}
				else
					DisplaySettings.RestoreVideoMode();

				Form form = windowControl as Form;
				if( form != null )
				{
					if( fullScreen )
					{
						form.FormBorderStyle = FormBorderStyle.None;
						form.TopMost = !Debugger.IsAttached;
					}
					else
					{
						form.FormBorderStyle = FormBorderStyle.Sizable;
						form.TopMost = false;
					}
				}

				if( fullScreen )
				{
					windowControl.Location = new System.Drawing.Point( 0, 0 );
					windowControl.Size = new System.Drawing.Size( videoMode.Size.X, videoMode.Size.Y );
				}

				OnResize();
				OnSystemPause( false );
				return;
			}

			// Otherwise the pass reads input, ticks and renders, with each stage timed by the
			// performance counters.
			if( RenderSystem.Instance.IsDeviceLostByTestCooperativeLevel() )
				return;

			PerfomanceCounter.TotalTimeCounter.Start();

			ProcessSystemMouseDevice();
			DoTick();

			renderTimeCounter.Start();
			RenderScene();
			renderTimeCounter.End();

			PerfomanceCounter.TotalTimeCounter.End();
		}

		unsafe void ProcessSystemMouseDevice()
		{
			// Runs only in relative mode when the system mouse device is enabled and present. With
			// more than one monitor, the cursor is confined to the client area of the active form.
			if( !mouseRelativeMode || !useSystemMouseDeviceForRelativeMode )
				return;
			if( SystemMouseDevice.Instance == null )
				return;

			//keep the cursor inside the window when there are several monitors
			if( GetSystemMetrics( MonitorCountMetric ) > 1 )
			{
				Form form = WindowControl as Form;
				if( form != null && form == Form.ActiveForm )
				{
					System.Drawing.Rectangle rectangle = form.RectangleToScreen( form.ClientRectangle );

					ClipRectangle clipRectangle = new ClipRectangle();
					clipRectangle.Left = rectangle.Left;
					clipRectangle.Top = rectangle.Top;
					clipRectangle.Right = rectangle.Right;
					clipRectangle.Bottom = rectangle.Bottom;
					ClipCursor( (IntPtr)( &clipRectangle ) );
				}
			}

			SystemMouseDevice.State state = SystemMouseDevice.Instance.GetState();
			// Movement is the device delta in pixels divided by the video mode size; for example,
			// 64 pixels right in a 1280-wide mode gives 0.05. The cursor is then recentered, and
			// zero movement sends nothing.
			if( state.Position.X != 0 || state.Position.Y != 0 )
			{
				Vec2 offset = new Vec2(
					(float)state.Position.X / videoMode.Size.X,
					(float)state.Position.Y / videoMode.Size.Y );
				OnMouseMove( offset );

				MousePosition = new Vec2( 0.5f, 0.5f );
			}
		}

		/// <summary>
		/// Does some actions on application tick.
		/// </summary>
		public void DoTick()
		{
			// Without the system mouse device, relative mode recenters the cursor on every tick so
			// WindowControl_MouseMove can measure the next offset from the center.
			if( !isCreated || !WindowShow )
				return;

			//update input
			if( MouseRelativeMode && !useSystemMouseDeviceForRelativeMode )
				MousePosition = new Vec2( 0.5f, 0.5f );

			soundTimeCounter.Start();
			if( SoundWorld.Instance != null )
				SoundWorld.Instance.Update( Time );
			soundTimeCounter.End();

			Log._FlushCachedLog();

			float currentTime = Time;
			// A zero delta skips OnTick and leaves lastTickTime unchanged, so the elapsed time
			// carries into the next tick.
			float delta = currentTime - lastTickTime;
			if( delta != 0 )
			{
				lastTickTime = currentTime;

				//logic tick
				OnTick( delta );
			}
		}

		void DestroyApplicationWindow()
		{
			// Shuts down the system mouse device before the window goes, closes the form and drops
			// the reference, then restores a full-screen display mode. Once windowControl is null,
			// further calls do nothing.
			if( windowControl == null )
				return;

			SystemMouseDevice.Shutdown();

			windowControl.Hide();

			Form form = windowControl as Form;
			if( form != null )
				form.Close();

			windowControl = null;

			if( fullScreen )
				DisplaySettings.RestoreVideoMode();
		}

		#region WindowProc

		void WindowControl_Resize( object sender, EventArgs e )
		{
			OnResize();
		}

		void WindowControl_KeyDown( object sender, KeyEventArgs e )
		{
			// Key codes outside the 512-entry table are reported through Log.Fatal.
			int keyCode = (int)e.KeyCode;
			if( keyCode < 0 || keyCode >= 512 )
				Log.Fatal( StringTransforms.DecodeBase64Unicode(
					"RQBuAGcAaQBuAGUAQQBwAHAAOgAgAGsAZQB5AEMAbwBkAGUAIAA8ACAAMAAgAHwAfAAgAGsAZQB5AEMAbwBkAGUAIAA+ACAANQAxADIA" ) );

			buttonsAndKeysArray[ keyCode ] = true;
			if( OnKeyDown( e ) )
				e.Handled = true;

			// Windows Forms reports only the generic ShiftKey and ControlKey, so GetKeyState's
			// high bit is checked for each side. A separate OnKeyDown is raised for a side that is
			// down but not yet recorded. For example, holding left Shift and then pressing right
			// Shift raises a new event only for the right side.
			if( e.KeyCode == Keys.ShiftKey )
			{
				if( ( GetKeyState( Keys.LShiftKey ) & 0x8000 ) == 0x8000 && !buttonsAndKeysArray[ (int)Keys.LShiftKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.LShiftKey ] = true;
					if( OnKeyDown( new KeyEventArgs( Keys.LShiftKey ) ) )
						e.Handled = true;
				}
				if( ( GetKeyState( Keys.RShiftKey ) & 0x8000 ) == 0x8000 && !buttonsAndKeysArray[ (int)Keys.RShiftKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.RShiftKey ] = true;
					if( OnKeyDown( new KeyEventArgs( Keys.RShiftKey ) ) )
						e.Handled = true;
				}
			}

			if( e.KeyCode == Keys.ControlKey )
			{
				if( ( GetKeyState( Keys.LControlKey ) & 0x8000 ) == 0x8000 && !buttonsAndKeysArray[ (int)Keys.LControlKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.LControlKey ] = true;
					if( OnKeyDown( new KeyEventArgs( Keys.LControlKey ) ) )
						e.Handled = true;
				}
				if( ( GetKeyState( Keys.RControlKey ) & 0x8000 ) == 0x8000 && !buttonsAndKeysArray[ (int)Keys.RControlKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.RControlKey ] = true;
					if( OnKeyDown( new KeyEventArgs( Keys.RControlKey ) ) )
						e.Handled = true;
				}
			}
		}

		void WindowControl_KeyPress( object sender, KeyPressEventArgs e )
		{
			if( OnKeyPress( e ) )
				e.Handled = true;
		}

		void WindowControl_KeyUp( object sender, KeyEventArgs e )
		{
			int keyCode = (int)e.KeyCode;
			if( keyCode < 0 || keyCode >= 512 )
				Log.Fatal( StringTransforms.DecodeBase64Unicode(
					"RQBuAGcAaQBuAGUAQQBwAHAAOgAgAGsAZQB5AEMAbwBkAGUAIAA8ACAAMAAgAHwAfAAgAGsAZQB5AEMAbwBkAGUAIAA+ACAANQAxADIA" ) );

			buttonsAndKeysArray[ keyCode ] = false;
			if( OnKeyUp( e ) )
				e.Handled = true;

			// Mirror of KeyDown: a side is released only when its high bit is clear and it was
			// recorded as down. Releasing one Shift while the other is held therefore keeps the
			// held side pressed.
			if( e.KeyCode == Keys.ShiftKey )
			{
				if( ( GetKeyState( Keys.LShiftKey ) & 0x8000 ) != 0x8000 && buttonsAndKeysArray[ (int)Keys.LShiftKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.LShiftKey ] = false;
					if( OnKeyUp( new KeyEventArgs( Keys.LShiftKey ) ) )
						e.Handled = true;
				}
				if( ( GetKeyState( Keys.RShiftKey ) & 0x8000 ) != 0x8000 && buttonsAndKeysArray[ (int)Keys.RShiftKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.RShiftKey ] = false;
					if( OnKeyUp( new KeyEventArgs( Keys.RShiftKey ) ) )
						e.Handled = true;
				}
			}

			if( e.KeyCode == Keys.ControlKey )
			{
				if( ( GetKeyState( Keys.LControlKey ) & 0x8000 ) != 0x8000 && buttonsAndKeysArray[ (int)Keys.LControlKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.LControlKey ] = false;
					if( OnKeyUp( new KeyEventArgs( Keys.LControlKey ) ) )
						e.Handled = true;
				}
				if( ( GetKeyState( Keys.RControlKey ) & 0x8000 ) != 0x8000 && buttonsAndKeysArray[ (int)Keys.RControlKey ] )
				{
					buttonsAndKeysArray[ (int)Keys.RControlKey ] = false;
					if( OnKeyUp( new KeyEventArgs( Keys.RControlKey ) ) )
						e.Handled = true;
				}
			}
		}

		void WindowControl_MouseDown( object sender, MouseEventArgs e )
		{
			// Mono reports every held button with a press, so the pressed one is the one that was
			// not held before.
			MouseButtons button = e.Button & ~buttonsPressedAtMouse;
			// Example: with Left already in the mask and e.Button equal to Left|Right, the pressed
			// button is Right. If every reported button is already in the mask, the reported value
			// is used as is.
			if( button == MouseButtons.None )
				button = e.Button;
			buttonsPressedAtMouse |= button;
			OnMouseDown( button );
		}

		void WindowControl_MouseUp( object sender, MouseEventArgs e )
		{
			// Mono reports every button held before a release, so the released one is the one that
			// is no longer down.
			MouseButtons button = e.Button & ~Control.MouseButtons;
			// Example: with e.Button equal to Left|Right and Control.MouseButtons still showing
			// Right, the released button is Left.
			if( button == MouseButtons.None )
				button = e.Button;
			buttonsPressedAtMouse &= ~button;
			OnMouseUp( button );
		}

		void WindowControl_MouseDoubleClick( object sender, MouseEventArgs e )
		{
			OnMouseDoubleClick( e.Button );
		}

		void WindowControl_MouseMove( object sender, MouseEventArgs e )
		{
			// In relative mode the offset from the center is reported; for example, a cursor at
			// (0.55, 0.5) gives (0.05, 0). With the system mouse device, movement is reported by
			// ProcessSystemMouseDevice instead. Outside relative mode, the absolute position is
			// normalized by the video mode size.
			if( MouseRelativeMode )
			{
				if( useSystemMouseDeviceForRelativeMode )
					return;

				Vec2 delta = MousePosition - new Vec2( 0.5f, 0.5f );
				OnMouseMove( delta );
			}
			else
			{
				Vec2 pos = new Vec2( (float)e.X / videoMode.Size.X, (float)e.Y / videoMode.Size.Y );
				OnMouseMove( pos );
			}
		}

		void WindowControl_MouseWheel( object sender, MouseEventArgs e )
		{
			OnMouseWheel( e.Delta );
		}

		void WindowControl_Activated( object sender, EventArgs e )
		{
			// Regaining focus in full screen restores the form from minimized and requests the
			// display mode again, because Deactivate switched back to the desktop mode. Sound and
			// the clocks then resume.
			if( fullScreen )
			{
				Form form = WindowControl as Form;
				if( form != null )
					form.WindowState = FormWindowState.Normal;

				needToSetVideoMode = true;
			}

			OnSystemPause( false );
		}

		void WindowControl_Deactivate( object sender, EventArgs e )
		{
			// Losing focus lifts cursor clipping and pauses the application. In full screen it
			// also minimizes the form and restores the desktop mode, unless the application is
			// exiting.
			if( useSystemMouseDeviceForRelativeMode )
				ClipCursor( IntPtr.Zero );

			OnSystemPause( true );

			if( fullScreen )
			{
				Form form = WindowControl as Form;
				if( form != null )
					form.WindowState = FormWindowState.Minimized;

				if( !exit )
					DisplaySettings.RestoreVideoMode();
			}
		}

		#endregion

		/// <summary>
		/// Returns the config.
		/// </summary>
		public Config Config
		{
			get { return config; }
		}

		/// <summary>
		/// Name of the config file.
		/// </summary>
		/// <remarks>
		/// This is useful before call <see cref="Init"/> function.
		/// </remarks>
		public static string ConfigName
		{
			get { return configName; }
			set { configName = value; }
		}

		/// <summary>
		/// Enable/disable full-screen.
		/// </summary>
		public bool FullScreen
		{
			get { return fullScreen; }
			set
			{
				// Before Create, the flag is only stored. After Create, leaving full screen moves
				// the form through Minimized and back to its previous state, and the actual switch
				// is left to OnApplicationIdle.
				if( fullScreen == value )
					return;

				fullScreen = value;

				if( isCreated )
				{
					if( !fullScreen )
					{
						Form form = WindowControl as Form;
						if( form != null )
						{
							FormWindowState state = form.WindowState;
							form.WindowState = FormWindowState.Minimized;
							form.WindowState = state;
						}
					}
					needToSetVideoMode = true;
				}
			}
		}

		/// <summary>
		/// Return last FullScreen video mode resolution of window
		/// </summary>
		public Vec2i LastFullScreenWindowSize
		{
			get { return lastFullScreenWindowSize; }
		}

		/// <summary>
		/// Returns screen gui renderer.
		/// </summary>
		public GuiRenderer ScreenGuiRenderer
		{
			get { return screenGuiRenderer; }
		}

		public bool NoRenderNextFrame { get { return noRenderNextFrame; } set { noRenderNextFrame = value; } }

		/// <summary>
		/// The current sound default channel group.
		/// </summary>
		public ChannelGroup DefaultSoundChannelGroup
		{
			get { return soundDefaultChannelGroup; }
		}

		/// <summary>
		/// Returns bool whether the application is created.
		/// </summary>
		public bool IsCreated
		{
			get { return isCreated; }
		}

		/// <summary>
		/// Static, so it can be read or changed before any instance exists and after Shutdown.
		/// </summary>
		public static string RenderTechnique { get { return renderTechnique; } set { renderTechnique = value; } }

		/// <summary>
		/// Matches on the full display name, which includes version, culture and public key token,
		/// so an already-loaded copy is reused instead of being loaded again.
		/// </summary>
		Assembly FindLoadedAssembly( AssemblyName name )
		{
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				if( assembly.FullName == name.FullName )
					return assembly;
			}
			return null;
		}

		bool CallEngineInitialization()
		{
			// Succeeds with nothing to run when there is no definition file or no assembly
			// attribute. Otherwise it loads the named assembly and takes the first type whose
			// direct base class is EngineInitialization; a grandchild class is not matched. It
			// then constructs that type and returns the result of its OnInit. A type not found, or
			// any load error, is logged as fatal and fails Create.
			TextBlock block = TextBlockUtils.LoadFromVirtualFile(
				StringTransforms.DecodeBase64Unicode( "RABlAGYAaQBuAGkAdABpAG8AbgBzAC8ARQBuAGcAaQBuAGUALgBjAG8AbgBmAGkAZwA=" ) );
			if( block == null )
				return true;

			string assemblyFileName = block.GetAttribute(
				StringTransforms.DecodeBase64Unicode( "ZQBuAGcAaQBuAGUASQBuAGkAdABpAGEAbABpAHoAYQB0AGkAbwBuAEMAbABhAHMAcwBBAHMAcwBlAG0AYgBsAHkA" ) );
			if( string.IsNullOrEmpty( assemblyFileName ) )
				return true;

			Type initializationType = null;
			try
			{
				AssemblyName assemblyName = AssemblyName.GetAssemblyName( assemblyFileName );

				Assembly assembly = FindLoadedAssembly( assemblyName );
				if( assembly == null )
					assembly = AppDomain.CurrentDomain.Load( assemblyName );

				foreach( Type type in assembly.GetTypes() )
				{
					if( type.BaseType == typeof( EngineInitialization ) )
					{
						initializationType = type;
						break;
					}
				}

				if( initializationType == null )
				{
					Log.Fatal( StringTransforms.DecodeBase64Unicode(
						"RQBuAGcAaQBuAGUAQQBwAHAAOgAgAE4AbwAgAEUAbgBnAGkAbgBlAEkAbgBpAHQAaQBhAGwAaQB6AGEAdABpAG8AbgAgAGIAYQBzAGUAZAAgAGMAbABhAHMAcwAgAGkAbgAgAGEAcwBzAGUAbQBiAGwAeQAgACIAewAwAH0AIgA=" ),
						assemblyName.FullName );
					return false;
				}
			}
			catch( Exception ex )
			{
				Log.Fatal( StringTransforms.DecodeBase64Unicode(
					"RQBuAGcAaQBuAGUAQQBwAHAAOgAgAEwAbwBhAGQAIABhAHMAcwBlAG0AYgBsAHkAIABmAGEAaQBsAGUAZAAgACIAewAwAH0AIgAgACgAewAxAH0AKQA=" ),
					assemblyFileName, ex.Message );
				return false;
			}

			// This call runs outside the try, so exceptions from construction or OnInit are not
			// logged by the handler above; they reach the caller.
			EngineInitialization initialization = (EngineInitialization)initializationType.GetConstructor( new Type[ 0 ] ).Invoke( null );
			return initialization.OnInit();
		}

		public bool IsResourceEditor
		{
			get { return isResourceEditor; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetIsResourceEditor()
		{
			// Once set, this flag is never cleared here. Create passes whether either editor flag
			// is set to RendererAddition.Init.
			isResourceEditor = true;
		}

		public bool IsMapEditor
		{
			get { return isMapEditor; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetIsMapEditor()
		{
			isMapEditor = true;
		}

		protected virtual void OnHideAnyEditorSplashForms()
		{
		}

		public void DoHideAnyEditorSplashForms()
		{
			OnHideAnyEditorSplashForms();
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		protected virtual void _OnAfterRendererWorldInit()
		{
		}
	}
}
