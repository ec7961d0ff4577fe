/*
 * Scene manager members that bridge native callbacks and object creation. DestroyRealObject tears
 * down listeners, nodes and movable objects before the native manager itself. The _FromOgre
 * methods let native code ask the managed side to update the scene graph and fill the render
 * queue, mapping native cameras back to their wrappers. The Create methods wrap new native
 * objects. The render queue listener list mirrors the native registrations.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class SceneManager
	{
		internal readonly List<RenderQueueListener> renderQueueListeners = new List<RenderQueueListener>();

		internal unsafe void DestroyRealObject()
		{
			if( realObject == null )
				return;
			// Each removal goes through RemoveRenderQueueListener so the native manager
			// unregisters the listener too; the copy keeps the loop valid while the list shrinks.
			foreach( RenderQueueListener listener in renderQueueListeners.ToArray() )
				RemoveRenderQueueListener( listener );
			// Nodes and movable objects are disposed over copies of the key collections, all
			// before the native manager is destroyed.
			foreach( SceneNode node in new List<SceneNode>( sceneNodes.Keys ) )
				node.Dispose();
			foreach( MovableObject movableObject in new List<MovableObject>( movableObjects.Keys ) )
				movableObject.Dispose();
			Ogre.OgreNative.SceneManager_destroy( (Ogre.SceneManager*)realObject );
			realObject = null;
			if( instance == this )
				instance = null;
		}

		public unsafe void _SetSkyBox( string materialName, ColorValue colorScale )
		{
			skyBoxTextureName = materialName;
			skyBoxColorScale = colorScale;
			Ogre.OgreNative.SceneManager_setSky( (Ogre.SceneManager*)realObject, materialName );
		}

		public unsafe void _SetSkyDome( string materialName, float curvature, float tiling, int xSegments,
			int ySegments, int ySegmentsKeep, ColorValue colorScale )
		{
			Ogre.OgreNative.SceneManager_setSky( (Ogre.SceneManager*)realObject, materialName );
		}

		internal unsafe Camera GetCamera( Ogre.Camera* camera )
		{
			// A linear search over every movable object; a native camera with no wrapper gives
			// null, which the callers pass on unchanged.
			foreach( MovableObject movableObject in movableObjects.Keys )
			{
				Camera c = movableObject as Camera;
				if( c != null && c.realObject == camera )
					return c;
			}
			return null;
		}

		internal unsafe void _updateSceneGraphFromOgre( Ogre.Camera* camera )
		{
			if( _updateSceneGraph != null )
				_updateSceneGraph( GetCamera( camera ) );
		}

		/// <summary>
		/// Fills the render queue for the camera: through the installed scene management, or by
		/// testing every scene node; objects excluded from culling are always queued.
		/// </summary>
		internal unsafe void _findVisibleObjectsFromOgre( Ogre.Camera* ogreCamera, bool onlyShadowCasters )
		{
			Camera camera = GetCamera( ogreCamera );
			// An installed _findVisibleObjects handler replaces the per-node test entirely; static
			// meshes excluded from culling are queued afterwards in either case.
			if( _findVisibleObjects != null )
				_findVisibleObjects( camera, onlyShadowCasters );
			else
				SimpleFindVisibleObjects( camera, onlyShadowCasters );
			foreach( StaticMeshObject staticMeshObject in noSceneManagementCullingStaticMeshObjects.Keys )
				staticMeshObject._AddToCurrentRenderQueue( camera, onlyShadowCasters );
		}

		internal unsafe void renderSingleObject( Ogre.Renderable* renderable, Ogre.Pass* pass, bool doLightIteration,
			std.NativeLightList* manualLightList )
		{
			currentRenderOgrePass = pass;
		}

		public unsafe void AddRenderQueueListener( RenderQueueListener listener, bool onceOnly )
		{
			renderQueueListeners.Add( listener );
			Ogre.OgreNative.SceneManager_addRenderQueueListener( (Ogre.SceneManager*)realObject, listener.realObject );
			// Once-only listeners stay in both lists until _RenderOneFrame removes them after the
			// next frame.
			if( onceOnly )
				renderQueueListenersForOnceRenderFrame.Add( listener );
		}

		public unsafe void RemoveRenderQueueListener( RenderQueueListener listener )
		{
			// The native side is told only when the listener was in the list, so removing a
			// listener twice, or one never added, does nothing.
			if( renderQueueListeners.Remove( listener ) )
				Ogre.OgreNative.SceneManager_removeRenderQueueListener( (Ogre.SceneManager*)realObject, listener.realObject );
		}

		/// <summary>
		/// Creates a particle system from a template; null when no template has the name.
		/// </summary>
		public unsafe ParticleSystem CreateParticleSystem( string templateName )
		{
			Ogre.ParticleSystem* p = Ogre.OgreNative.SceneManager_createParticleSystem( (Ogre.SceneManager*)realObject,
				"ParticleSystem" + ( ogreObjectNameCounter++ ).ToString(), templateName );
			if( p == null )
				return null;
			ParticleSystem system = new ParticleSystem( p, templateName );
			particleSystems.Add( system, system );
			return system;
		}

		public unsafe RenderLight CreateLight()
		{
			return new RenderLight( Ogre.OgreNative.SceneManager_createLight( (Ogre.SceneManager*)realObject ) );
		}

		public unsafe BillboardSet CreateBillboardSet()
		{
			return new BillboardSet( Ogre.OgreNative.SceneManager_createBillboardSet( (Ogre.SceneManager*)realObject ) );
		}

		public unsafe RibbonTrail CreateRibbonTrail( int chainCount, int maxElements )
		{
			return new RibbonTrail( Ogre.OgreNative.SceneManager_createRibbonTrail( (Ogre.SceneManager*)realObject,
				chainCount, maxElements ) );
		}
	}
}
