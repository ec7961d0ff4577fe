/*
 * Starts, stops and drives the renderer. InitInternal builds the native root, render system,
 * window, scene manager and default camera and viewport, then starts the resource managers in a
 * fixed order. ShutdownInternal takes these down in roughly the reverse order and sets the
 * shut-down flag. _RenderOneFrame runs between the two and acts on state set earlier, such as
 * pending compositor rebuilds and once-only queue listeners. The flag is kept in Module1 and read
 * through rendererShutdowned.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public partial class RendererWorld
	{
		/// <summary>
		/// Set when the renderer was shut down; wrappers disposed after that log a fatal error.
		/// </summary>
		internal static bool rendererShutdowned
		{
			get { return Module1.rendererShutdowned; }
			set { Module1.rendererShutdowned = value; }
		}

		internal unsafe bool InitInternal( string renderSystemAssemblyFileName, bool startedAtFullScreen,
			RenderSystem.MaxPixelShaders maxPixelShaders, RenderSystem.MaxVertexShaders maxVertexShaders )
		{
			// Cleared before anything is built, so a renderer started again after a shutdown does
			// not report its own later disposals as happening after shutdown.
			rendererShutdowned = false;
			statistics.Clear();

			realRoot = Ogre.Root.Create();
			logListener = realRoot->addLogListener();
			virtualArchiveFactory = realRoot->addArchiveFactory();

			// The RenderSystem constructor sets RenderSystem.Instance, which TextureManager.Init
			// relies on below when it subscribes to RenderSystemEvent.
			renderSystem = new RenderSystem( realRoot->getRenderSystem() );
			realRoot->getRenderSystem()->listener = realRoot->addRenderSystemListener();

			Ogre.RenderWindow* window = realRoot->createRenderWindow( externalWindowHandle, startedAtFullScreen,
				colorDepth, fullScreenAntialiasing, verticalSyncInitialized && verticalSync );
			renderWindow = new RenderWindow( window );

			myOgreSceneManagerFactory = realRoot->addSceneManagerFactory();
			sceneManager = new SceneManager( realRoot->createSceneManager( myOgreSceneManagerFactory ) );
			myOgreShadowListener = realRoot->addShadowListener( (Ogre.SceneManager*)sceneManager.realObject );

			defaultCamera = new Camera( Ogre.OgreNative.SceneManager_createCamera( (Ogre.SceneManager*)sceneManager.realObject ) );
			defaultViewport = renderWindow.AddViewport( defaultCamera );

			HardwareBufferManager.Init();
			ManualRenderer.Init();
			TextureManager.Init();
			MaterialManager.Init();
			GpuProgramManager.Init();
			MeshManager.Init();
			ParticleSystemManager.Init();
			FontManager.Init();
			CompositorManager.Init();
			DebugGeometry.instance = new DebugGeometry();

			//errors collected while resources were set up are reported together
			resourcesInitialized = true;
			// Errors gathered before resourcesInitialized became true are logged as warnings here
			// and the list is emptied, so each is reported once.
			foreach( string error in resourceInitializationErrors )
				Log.Warning( error );
			resourceInitializationErrors.Clear();

			return true;
		}

		/// <summary>
		/// Undoes InitInternal in reverse order; every step checks what exists, so a half-built
		/// renderer is taken down too.
		/// </summary>
		internal unsafe void ShutdownInternal()
		{
			foreach( GuiRenderer guiRenderer in guiRenderers.ToArray() )
				guiRenderer.Dispose();

			MeshGeometryReceiverImpl.Shutdown();
			CompositorManager.Shutdown();
			FontManager.Shutdown();
			ParticleSystemManager.Shutdown();
			MeshManager.Shutdown();
			GpuProgramManager.Shutdown();
			MaterialManager.Shutdown();
			TextureManager.Shutdown();
			ManualRenderer.Shutdown();
			HardwareBufferManager.Shutdown();
			DebugGeometry.instance = null;

			defaultViewport = null;
			// Disposing a render target removes it from renderTargets, so the values are copied to
			// a list first.
			foreach( RenderTarget renderTarget in new List<RenderTarget>( renderTargets.Values ) )
				renderTarget.Dispose();
			renderWindow = null;
			if( defaultCamera != null )
			{
				defaultCamera.Dispose();
				defaultCamera = null;
			}
			if( sceneManager != null )
			{
				sceneManager.Dispose();
				sceneManager = null;
			}

			if( realRoot != null )
			{
				if( myOgreShadowListener != null )
					Module1.UnregisterShadowListener( myOgreShadowListener );
				// Listeners are unregistered while the root still exists, because realRoot is
				// needed to reach the render system's listener.
				if( renderSystem != null && realRoot->getRenderSystem()->listener != null )
					Module1.UnregisterRenderSystemListener( realRoot->getRenderSystem()->listener );
				if( logListener != null )
					Module1.UnregisterLogListener( logListener );
				realRoot->shutdown();
				realRoot = null;
			}
			myOgreShadowListener = null;
			myOgreSceneManagerFactory = null;
			logListener = null;
			virtualArchiveFactory = null;
			if( RenderSystem.instance == renderSystem )
				RenderSystem.instance = null;
			renderSystem = null;
			resourcesInitialized = false;

			rendererShutdowned = true;
		}

		/// <summary>
		/// Renders one frame: the scene of every viewport, then the queue listeners group by group.
		/// Returns false when the device is lost or the frame failed.
		/// </summary>
		public unsafe bool _RenderOneFrame( float time )
		{
			raise_BeforeRenderFrame();

			lastButOneRenderTime = lastRenderTime;
			lastRenderTime = time;
			statistics.Clear();

			// With a lost device nothing is drawn and false is returned, but the GUI renderers and
			// debug geometry are still cleared below, so their queued work does not carry into the
			// next frame.
			bool result = !renderSystem.IsDeviceLost();
			if( result )
			{
				foreach( Viewport viewport in new List<Viewport>( viewports.Values ) )
				{
					if( viewport.needRecreateCompositors )
						viewport.RecreateCompositors();
				}

				sceneManager.UpdateParticleSystemsBounds();

				foreach( GuiRenderer guiRenderer in guiRenderers )
				{
					// Only GUI renderers with queued actions are counted; for example, renderers
					// with 3 and 0 actions give guiRenderersRendered 1 and guiRenderersBufferDraws
					// 3.
					if( guiRenderer.actions.Count == 0 )
						continue;
					statistics.guiRenderersRendered++;
					statistics.guiRenderersBufferDraws += guiRenderer.actions.Count;
				}

				try
				{
					Ogre.FrameStats stats = realRoot->renderOneFrame();
					statistics.triangleCount = stats.triangleCount;
					statistics.batchCount = stats.batchCount;
					statistics.lightCount = stats.lightCount;
				}
				catch( Exception e )
				{
					Log.Warning( "Renderer: {0}", e.Message );
					result = false;
				}

				sceneManager.ClearLastUpdatedSceneNodes();
				// Listeners added with onceOnly are removed after the frame they were added for,
				// and then the once-only list is emptied.
				foreach( RenderQueueListener listener in sceneManager.renderQueueListenersForOnceRenderFrame )
					sceneManager.RemoveRenderQueueListener( listener );
				sceneManager.renderQueueListenersForOnceRenderFrame.Clear();
			}

			foreach( GuiRenderer guiRenderer in guiRenderers )
				guiRenderer.Clear();
			DebugGeometry.instance.Clear();

			firstRenderOneFrame = false;
			raise_AfterRenderFrame();
			return result;
		}
	}

	/// <summary>
	/// The shut-down flag under the name RenderTexture reads.
	/// </summary>
	static class RendererGlobals
	{
		internal static bool rendererShutdowned
		{
			get { return RendererWorld.rendererShutdowned; }
		}
	}
}
