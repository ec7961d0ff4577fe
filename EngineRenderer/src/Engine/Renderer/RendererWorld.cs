/*
 * RendererWorld holds the renderer's process-wide state: static settings that can be assigned
 * before any instance exists, and one shared instance that _Init creates and _Shutdown releases.
 * That instance keeps the native Ogre pointers alongside managed wrappers for the render system,
 * window, scene manager, default camera and default viewport. Render targets and viewports are
 * kept in dictionaries keyed by IntPtr. Frame and internal-log events use synchronized add/remove
 * accessors, and the nested Statistics struct holds counters that Clear sets back to zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Forms = System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.Renderer
{
	/// <summary>
	/// The main class of the renderer.
	/// </summary>
	public partial class RendererWorld
	{
		RenderFrameDelegate _BeforeRenderFrame;
		RenderFrameDelegate _AfterRenderFrame;
		_InternalLogMessageDelegate _rendererInternalLogMessage;

		/// <summary>
		/// Static so callers can set them through the public static members before _Init creates
		/// the instance.
		/// </summary>
		internal static int colorDepth;
		internal static IntPtr externalWindowHandle = IntPtr.Zero;
		/// <summary>
		/// Records that SetVerticalSync was called, so an explicit false can be told apart from a
		/// value that was never set.
		/// </summary>
		internal static bool verticalSyncInitialized;
		internal static bool verticalSync;
		internal static int fullScreenAntialiasing;

		/// <summary>
		/// The single live instance. _Init asserts it is null, so a second _Init without an
		/// intervening _Shutdown fails that assertion.
		/// </summary>
		internal static RendererWorld instance;

		internal unsafe Ogre.Root* realRoot;
		internal unsafe OgreVirtualArchiveFactory* virtualArchiveFactory;

		internal bool resourcesInitialized;
		internal List<string> resourceInitializationErrors = new List<string>();

		internal bool rendererAdditionInitialized;

		internal RenderSystem renderSystem;
		internal RenderWindow renderWindow;

		internal unsafe MyOgreSceneManagerFactory* myOgreSceneManagerFactory;
		internal SceneManager sceneManager;
		internal unsafe MyOgreShadowListener* myOgreShadowListener;

		internal Camera defaultCamera;
		internal PolygonMode defaultCameraLastPolygonMode = PolygonMode.Solid;

		internal Viewport defaultViewport;
		internal List<GuiRenderer> guiRenderers = new List<GuiRenderer>();

		/// <summary>
		/// Both tables are keyed by IntPtr. RenderTargets exposes the values of the first one
		/// directly.
		/// </summary>
		internal Dictionary<IntPtr, RenderTarget> renderTargets = new Dictionary<IntPtr, RenderTarget>();
		internal Dictionary<IntPtr, Viewport> viewports = new Dictionary<IntPtr, Viewport>();
		/// <summary>
		/// Starts true. The ForceEnableCompositors setter pushes each change to every registered
		/// viewport.
		/// </summary>
		internal bool forceEnableCompoitors = true;

		internal List<RenderQueueInvocationSequence> renderQueueInvocationSequences =
			new List<RenderQueueInvocationSequence>();

		internal float lastButOneRenderTime;
		internal float lastRenderTime;
		internal Statistics statistics;

		internal unsafe MyLogListener* logListener;
		internal bool firstRenderOneFrame = true;

		internal bool invisibleInternalLogMessages;
		internal bool enableInternalLogMessages = true;

		/////////////////////////////////////////

		internal RendererWorld()
		{
		}

		public static int ColorDepth
		{
			get { return colorDepth; }
			set { colorDepth = value; }
		}

		public static IntPtr ExternalWindowHandle
		{
			get { return externalWindowHandle; }
			set { externalWindowHandle = value; }
		}

		public static void SetVerticalSync( bool value )
		{
			verticalSyncInitialized = true;
			verticalSync = value;
		}

		public static int FullScreenAntialiasing
		{
			get { return fullScreenAntialiasing; }
			set { fullScreenAntialiasing = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public static bool _Init( string renderSystemAssemblyFileName, bool startedAtFullScreen,
			RenderSystem.MaxPixelShaders maxPixelShaders, RenderSystem.MaxVertexShaders maxVertexShaders )
		{
			// Guards against creating two instances; the previous one must be shut down first.
			Trace.Assert( instance == null );
			instance = new RendererWorld();

			bool result = instance.InitInternal( renderSystemAssemblyFileName, startedAtFullScreen, maxPixelShaders,
				maxVertexShaders );
			// On failure the half-built instance is shut down and cleared, so Instance reports
			// null and a later _Init passes the assertion.
			if( !result )
			{
				if( instance != null )
				{
					instance.ShutdownInternal();
					instance = null;
				}
			}

			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public static void _Shutdown()
		{
			// Does nothing when no instance exists, so repeated calls have no further effect.
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		public static RendererWorld Instance
		{
			get { return instance; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _PostInitRendererAddition()
		{
			rendererAdditionInitialized = true;
		}

		public RenderWindow RenderWindow
		{
			get { return renderWindow; }
		}

		public Camera DefaultCamera
		{
			get { return defaultCamera; }
		}

		public Viewport DefaultViewport
		{
			get { return defaultViewport; }
		}

		public event RenderFrameDelegate BeforeRenderFrame
		{
			// Synchronized accessors lock on this instance, so concurrent subscribe and
			// unsubscribe calls are serialized.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _BeforeRenderFrame += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _BeforeRenderFrame -= value; }
		}

		protected void raise_BeforeRenderFrame()
		{
			// Invokes all handlers with no arguments and does nothing when none are attached.
			if( _BeforeRenderFrame != null )
				_BeforeRenderFrame();
		}

		public event RenderFrameDelegate AfterRenderFrame
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _AfterRenderFrame += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _AfterRenderFrame -= value; }
		}

		protected void raise_AfterRenderFrame()
		{
			if( _AfterRenderFrame != null )
				_AfterRenderFrame();
		}

		public bool ForceEnableCompositors
		{
			get { return forceEnableCompoitors; }
			set
			{
				// Only a real change reaches the viewports, so assigning the current value again
				// costs nothing.
				if( forceEnableCompoitors != value )
				{
					forceEnableCompoitors = value;
					// Iterates a copy of the values, so the viewports dictionary can change during
					// UpdateForceEnableCompositors without invalidating the enumeration.
					foreach( Viewport viewport in new List<Viewport>( viewports.Values ) )
						viewport.UpdateForceEnableCompositors();
				}
			}
		}

		public void DisableAllCompositors()
		{
			// Enumerates the live dictionary with no copy, so setting Enabled must not add or
			// remove viewports during the loop.
			foreach( Viewport viewport in viewports.Values )
			{
				foreach( CompositorInstance compositorInstance in viewport.compositorInstances )
					compositorInstance.Enabled = false;
			}
		}

		public string DriverName
		{
			get
			{
				// Built only from constants, so the text never varies with the render system that
				// was loaded.
				return string.Format( "OGRE {0}.{1}.{2} {3}", 1, 4, 5, "Eihort" );
			}
		}

		public Statistics GetStatistics()
		{
			// Statistics is a struct, so callers get a copy that does not follow later counter
			// updates.
			return statistics;
		}

		public float LastRenderTime
		{
			get { return lastRenderTime; }
		}

		public float LastButOneRenderTime
		{
			get { return lastButOneRenderTime; }
		}

		/// <summary>
		/// A live view rather than a snapshot: it reflects later additions, and enumerating it
		/// while targets are added or removed throws.
		/// </summary>
		public Dictionary<IntPtr, RenderTarget>.ValueCollection RenderTargets
		{
			get { return renderTargets.Values; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool _InvisibleInternalLogMessages
		{
			get { return invisibleInternalLogMessages; }
			set { invisibleInternalLogMessages = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool _EnableInternalLogMessages
		{
			get { return enableInternalLogMessages; }
			set { enableInternalLogMessages = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public event _InternalLogMessageDelegate _InternalLogMessage
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _rendererInternalLogMessage += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _rendererInternalLogMessage -= value; }
		}

		protected void raise__InternalLogMessage( string message )
		{
			if( _rendererInternalLogMessage != null )
				_rendererInternalLogMessage( message );
		}

		/////////////////////////////////////////

		internal void DoInternalLogMessage( string message )
		{
			// Same behaviour as raise__InternalLogMessage but reachable from other renderer
			// classes. It does not consult the enable or invisible flags itself.
			if( _rendererInternalLogMessage != null )
				_rendererInternalLogMessage( message );
		}

		/////////////////////////////////////////

		public delegate void RenderFrameDelegate();

		/////////////////////////////////////////

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _InternalLogMessageDelegate( string message );

		/////////////////////////////////////////

		public struct Statistics
		{
			/// <summary>
			/// Internal fields let the renderer update the counters directly while outside code
			/// sees read-only properties.
			/// </summary>
			internal int triangleCount;
			internal int batchCount;
			internal int guiRenderersRendered;
			internal int guiRenderersBufferDraws;
			internal int lightCount;

			public int GuiRenderersRendered
			{
				get { return guiRenderersRendered; }
			}

			public int GuiRenderersBufferDraws
			{
				get { return guiRenderersBufferDraws; }
			}

			public int TriangleCount
			{
				get { return triangleCount; }
			}

			public int BatchCount
			{
				get { return batchCount; }
			}

			public int LightCount
			{
				get { return lightCount; }
			}

			internal void Clear()
			{
				// Resets all five counters to zero, leaving the struct as it is right after
				// default construction.
				guiRenderersRendered = 0;
				guiRenderersBufferDraws = 0;
				triangleCount = 0;
				batchCount = 0;
				lightCount = 0;
			}
		}
	}
}
