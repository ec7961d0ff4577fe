// Stands in for the native renderer (Ogre): the root, render system, render targets, viewports,
// the scene manager with its render queue, and the listeners the wrappers register. A frame runs
// the wrappers' scene callbacks and render-queue listeners in group order; nothing is drawn.
using System;
using System.Collections.Generic;
using Engine.Renderer;

namespace Ogre
{
	internal enum LogMessageLevel
	{
		LML_TRIVIAL = 1,
		LML_NORMAL = 2,
		LML_CRITICAL = 3,
	}

	/// <summary>Counts of one frame.</summary>
	internal struct FrameStats
	{
		public int triangleCount;
		public int batchCount;
		public int lightCount;
	}

	internal unsafe partial struct Root
	{
		public RenderSystem* renderSystem;
		public MyLogListener* logListener;
		public MyOgreSceneManager* sceneManager;

		internal class State
		{
			public readonly List<IntPtr> targets = new List<IntPtr>();
			public readonly List<IntPtr> blocks = new List<IntPtr>();
		}

		public static Root* current;

		Root* Self
		{
			get { fixed( Root* p = &this ) return p; }
		}

		T* NewOwned<T>() where T : unmanaged
		{
			T* p = NativeHeap.New<T>();
			NativeHeap.GetState<State>( Self ).blocks.Add( (IntPtr)p );
			return p;
		}

		public static Root* Create()
		{
			Root* root = NativeHeap.New<Root>();
			current = root;
			root->renderSystem = root->NewOwned<RenderSystem>();
			root->renderSystem->capabilities = root->NewOwned<RenderSystemCapabilities>();
			root->renderSystem->capabilities->Init();
			Material.CreateBaseWhite();
			return root;
		}

		public MyLogListener* addLogListener()
		{
			logListener = NewOwned<MyLogListener>();
			return logListener;
		}

		/// <summary>Sends a message to the registered log listener, as the native log does.</summary>
		public static void logMessage( string text, LogMessageLevel level )
		{
			if( current != null && current->logListener != null )
				Module1.ForwardOgreLogMessage( current->logListener, NativeHeap.NativeString( text ), level, false,
					NativeHeap.NativeString( "Ogre.log" ) );
		}

		public OgreVirtualArchiveFactory* addArchiveFactory()
		{
			return NewOwned<OgreVirtualArchiveFactory>();
		}

		public RenderSystem* getRenderSystem()
		{
			return renderSystem;
		}

		public OgreRenderSystemListener* addRenderSystemListener()
		{
			return NewOwned<OgreRenderSystemListener>();
		}

		/// <summary>A window over the given handle, sized as its client area (800x600 without one).</summary>
		public RenderWindow* createRenderWindow( IntPtr handle, bool fullScreen, int colourDepth, int fsaa, bool vsync )
		{
			// Ogre's createRenderWindow takes the width and height as arguments. Here they come
			// from the control's client area instead, and a null handle or one that Forms does not
			// own gives 800x600.
			System.Windows.Forms.Control control = handle != IntPtr.Zero ? System.Windows.Forms.Control.FromHandle( handle ) : null;
			RenderWindow* window = NativeHeap.New<RenderWindow>();
			window->target.width = control != null ? control.ClientSize.Width : 800;
			window->target.height = control != null ? control.ClientSize.Height : 600;
			window->target.colourDepth = colourDepth;
			window->target.fsaa = fsaa;
			window->target.isFullScreen = fullScreen;
			window->windowHandle = handle;
			window->vsync = vsync;
			NativeHeap.GetState<State>( Self ).targets.Add( (IntPtr)window );
			logMessage( string.Format( "Created render window {0}x{1}", window->target.width, window->target.height ),
				LogMessageLevel.LML_NORMAL );
			return window;
		}

		public void removeTarget( RenderTarget* target )
		{
			NativeHeap.GetState<State>( Self ).targets.Remove( (IntPtr)target );
		}

		public MyOgreSceneManagerFactory* addSceneManagerFactory()
		{
			return NewOwned<MyOgreSceneManagerFactory>();
		}

		public MyOgreSceneManager* createSceneManager( MyOgreSceneManagerFactory* factory )
		{
			// The factory argument is ignored, and each call replaces the one scene manager that
			// renderOneFrame renders with. Ogre keeps every scene manager it creates.
			sceneManager = NativeHeap.New<MyOgreSceneManager>();
			sceneManager->base_.ambientLight = new ColourValue( 0, 0, 0, 1 );
			return sceneManager;
		}

		public MyOgreShadowListener* addShadowListener( SceneManager* sceneManager )
		{
			return NewOwned<MyOgreShadowListener>();
		}

		/// <summary>Renders the scene of every viewport of every target, in the order they were made.</summary>
		public FrameStats renderOneFrame()
		{
			// Returns per-frame counts, where Ogre's renderOneFrame returns a bool.
			MyOgreSceneManager* manager = sceneManager;
			manager->stats = new FrameStats();
			foreach( IntPtr target in NativeHeap.GetState<State>( Self ).targets.ToArray() )
			{
				foreach( IntPtr viewport in RenderTarget.GetViewports( (RenderTarget*)target ).ToArray() )
				{
					Viewport* v = (Viewport*)viewport;
					if( v->camera == null )
						continue;
					Module1.RenderSceneForCamera( manager, v->camera, v, true );
					Module1.PostRenderScene( manager );
				}
			}
			return manager->stats;
		}

		public void shutdown()
		{
			foreach( IntPtr target in NativeHeap.GetState<State>( Self ).targets.ToArray() )
				( (RenderTarget*)target )->destroy();
			foreach( IntPtr block in NativeHeap.GetState<State>( Self ).blocks )
				NativeHeap.Delete( (void*)block );
			MaterialManager.Clear();
			GpuProgramManager.Clear();
			CompositorManager.Clear();
			ParticleSystem.ClearTemplates();
			TextureManager.Clear();
			MeshManager.getSingleton().unloadAll();
			current = null;
			// The root block itself is freed as well, so the pointer is dangling after this call.
			// Ogre's shutdown leaves the Root object for its owner to delete.
			NativeHeap.Delete( Self );
		}
	}

	internal unsafe partial struct RenderSystem
	{
		public bool deviceLost;
		public OgreRenderSystemListener* listener;
		public RenderSystemCapabilities* capabilities;

		internal unsafe partial struct Listener
		{
		}

		/// <summary>The stand-in draws on no device of its own, so no GPU family matches.</summary>
		public sbyte* getDeviceDescription()
		{
			return NativeHeap.CString( "Stand-in renderer" );
		}

		public RenderSystemCapabilities* getCapabilities()
		{
			return capabilities;
		}

		public bool testCooperativeLevel()
		{
			return deviceLost;
		}
	}

	internal enum Capabilities
	{
	}

	/// <summary>The instruction limits sit at +96 and +100, where the wrapper reads them.</summary>
	[System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Explicit, Size = 128 )]
	internal unsafe partial struct RenderSystemCapabilities
	{
		[System.Runtime.InteropServices.FieldOffset( 0 )]
		public int numWorldMatrices;
		[System.Runtime.InteropServices.FieldOffset( 4 )]
		public int numTextureUnits;
		[System.Runtime.InteropServices.FieldOffset( 8 )]
		public int stencilBufferBitDepth;
		[System.Runtime.InteropServices.FieldOffset( 12 )]
		public int numVertexBlendMatrices;
		[System.Runtime.InteropServices.FieldOffset( 16 )]
		public int vertexProgramConstantFloatCount;
		[System.Runtime.InteropServices.FieldOffset( 20 )]
		public int vertexProgramConstantIntCount;
		[System.Runtime.InteropServices.FieldOffset( 24 )]
		public int vertexProgramConstantBoolCount;
		[System.Runtime.InteropServices.FieldOffset( 28 )]
		public int fragmentProgramConstantFloatCount;
		[System.Runtime.InteropServices.FieldOffset( 32 )]
		public int fragmentProgramConstantIntCount;
		[System.Runtime.InteropServices.FieldOffset( 36 )]
		public int fragmentProgramConstantBoolCount;
		[System.Runtime.InteropServices.FieldOffset( 40 )]
		public int numMultiRenderTargets;
		[System.Runtime.InteropServices.FieldOffset( 44 )]
		public float maxPointSize;
		[System.Runtime.InteropServices.FieldOffset( 48 )]
		public long capabilities;
		[System.Runtime.InteropServices.FieldOffset( 96 )]
		public int maxVertexProgramInstructions;
		[System.Runtime.InteropServices.FieldOffset( 100 )]
		public int maxFragmentProgramInstructions;

		/// <summary>The limits of a shader model 3 device, which the stand-in reports.</summary>
		public void Init()
		{
			numWorldMatrices = 256;
			numTextureUnits = 16;
			stencilBufferBitDepth = 8;
			numVertexBlendMatrices = 4;
			vertexProgramConstantFloatCount = 256;
			vertexProgramConstantIntCount = 16;
			vertexProgramConstantBoolCount = 16;
			fragmentProgramConstantFloatCount = 224;
			fragmentProgramConstantIntCount = 16;
			fragmentProgramConstantBoolCount = 16;
			numMultiRenderTargets = 4;
			maxPointSize = 64;
			// All bits are set, so every capability test passes. Ogre sets only the bits that the
			// device supports.
			capabilities = -1;
			maxVertexProgramInstructions = 65535;
			maxFragmentProgramInstructions = 65535;
		}
	}

	internal unsafe partial struct RenderTarget
	{
		public int width;
		public int height;
		public int colourDepth;
		public int fsaa;
		public bool isFullScreen;

		internal class Viewports
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		RenderTarget* Self
		{
			get { fixed( RenderTarget* p = &this ) return p; }
		}

		public static List<IntPtr> GetViewports( RenderTarget* target )
		{
			return NativeHeap.GetState<Viewports>( target ).list;
		}

		public Viewport* addViewport( Camera* camera )
		{
			Viewport* viewport = NativeHeap.New<Viewport>();
			viewport->camera = camera;
			viewport->target = Self;
			viewport->width = 1;
			viewport->height = 1;
			// Viewports render in the order they were added. Ogre renders them by z-order, which
			// this addViewport takes no argument for.
			GetViewports( Self ).Add( (IntPtr)viewport );
			return viewport;
		}

		public void destroy()
		{
			foreach( IntPtr viewport in GetViewports( Self ).ToArray() )
				( (Viewport*)viewport )->destroy();
			if( Root.current != null )
				Root.current->removeTarget( Self );
			NativeHeap.Delete( Self );
		}
	}

	internal unsafe partial struct RenderWindow
	{
		public RenderTarget target;
		public IntPtr windowHandle;
		public bool vsync;
	}

	internal unsafe partial struct RenderTexture
	{
		public RenderTarget target;

		/// <summary>A render target over a pixel buffer, rendered each frame with the window.</summary>
		public static RenderTexture* New( int width, int height )
		{
			RenderTexture* texture = NativeHeap.New<RenderTexture>();
			texture->target.width = width;
			texture->target.height = height;
			if( Root.current != null )
				NativeHeap.GetState<Root.State>( Root.current ).targets.Add( (IntPtr)texture );
			return texture;
		}
	}

	internal unsafe partial struct RenderTargetEvent
	{
		public RenderTarget* source;
	}

	internal unsafe partial struct RenderTargetViewportEvent
	{
		public Viewport* source;
	}

	internal unsafe partial struct Viewport
	{
		public Camera* camera;
		public RenderTarget* target;
		public float left, top, width, height;

		Viewport* Self
		{
			get { fixed( Viewport* p = &this ) return p; }
		}

		public CompositorInstance* createCompositorInstance( string name )
		{
			return CompositorInstance.New( CompositorManager.getByName( name ) );
		}

		public void destroy()
		{
			RenderTarget.GetViewports( target ).Remove( (IntPtr)Self );
			NativeHeap.Delete( Self );
		}
	}

	internal unsafe partial struct LogListener
	{
	}

	internal unsafe partial struct ShadowListener
	{
	}

	internal unsafe partial struct VisibleObjectsBoundsInfo
	{
	}

	internal unsafe partial struct Renderable
	{
	}

	internal unsafe partial struct RenderQueue
	{
	}

	internal unsafe partial struct RenderQueueInvocation
	{
	}

	internal unsafe partial struct RenderQueueInvocationSequence
	{
	}

	internal unsafe partial struct SceneNode
	{
	}

	/// <summary>The render operation of a renderable; vertexData first, as the wrappers expect.</summary>
	internal unsafe partial struct RenderOperation
	{
		public VertexData* vertexData;
		public int operationType;
		public bool useIndexes;
		public IndexData* indexData;
		public Renderable* srcRenderable;
	}
}
