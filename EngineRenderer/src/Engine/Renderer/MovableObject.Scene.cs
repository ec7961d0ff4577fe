using System;
using System.Reflection;

namespace Engine.Renderer
{
	public partial class MovableObject
	{
		internal unsafe void Init( Ogre.MovableObject* realObject, MovableTypes movableType )
		{
			this.realObject = realObject;
			this.movableType = movableType;
			visible = true;
			SceneManager.Instance.movableObjects.Add( this, this );
		}

		/// <summary>
		/// Detaches the object from its node and the scene manager; destroyNative also frees the
		/// native object.
		/// </summary>
		internal unsafe void Shutdown( bool destroyNative )
		{
			if( realObject == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );
			if( parentSceneNode != null )
				parentSceneNode.Detach( this );
			if( SceneManager.Instance != null )
				SceneManager.Instance.movableObjects.Remove( this );
			if( destroyNative )
				Ogre.OgreNative.MovableObject_destroy( realObject );
			realObject = null;
		}

		/// <summary>
		/// Queues the object for the camera unless onlyShadowCasters excludes it or a handler of
		/// AddToRenderQueue refuses it.
		/// </summary>
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public unsafe void _AddToCurrentRenderQueue( Camera camera, bool onlyShadowCasters )
		{
			if( onlyShadowCasters && !Ogre.OgreNative.MovableObject_getCastShadows( realObject ) )
				return;
			bool allowRender = true;
			raise_AddToRenderQueue( this, camera, onlyShadowCasters, ref allowRender );
			if( allowRender )
				Ogre.OgreNative.SceneManager_queueMovable( (Ogre.SceneManager*)SceneManager.Instance.realObject, realObject );
		}
	}
}
