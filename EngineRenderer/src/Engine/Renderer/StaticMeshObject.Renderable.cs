using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	public unsafe partial class StaticMeshObject
	{
		internal void UpdateBounds( Bounds bounds )
		{
			this.bounds = bounds;
		}

		/// <summary>
		/// Copies the transform to the native renderable, which draws with it.
		/// </summary>
		internal void UpdateRealRenderableTransform()
		{
			realRenderable->position = new Ogre.Vector3( position.X, position.Y, position.Z );
			realRenderable->orientation = new Ogre.Quaternion( rotation.W, rotation.X, rotation.Y, rotation.Z );
			realRenderable->scale = new Ogre.Vector3( scale.X, scale.Y, scale.Z );
		}

		internal void DestroyRealRenderable()
		{
			if( realRenderable == null )
				return;
			if( SceneManager.Instance != null )
				SceneManager.Instance.noSceneManagementCullingStaticMeshObjects.Remove( this );
			VertexData = null;
			IndexData = null;
			Ogre.NativeHeap.Delete( realRenderable );
			realRenderable = null;
		}

		/// <summary>
		/// Queues the object for the camera unless onlyShadowCasters excludes it or a handler of
		/// AddToRenderQueue refuses it.
		/// </summary>
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public void _AddToCurrentRenderQueue( Camera camera, bool onlyShadowCasters )
		{
			if( onlyShadowCasters && !CastShadows )
				return;
			bool allowRender = true;
			RaiseAddToRenderQueue( this, camera, ref allowRender );
			if( allowRender )
				Ogre.OgreNative.SceneManager_queueRenderable( (Ogre.SceneManager*)SceneManager.Instance.realObject,
					(Ogre.Renderable*)realRenderable, (int)renderQueueGroup,
					realRenderable->indexDataObject != null ? realRenderable->indexDataObject->indexCount / 3 : 0 );
		}
	}
}
