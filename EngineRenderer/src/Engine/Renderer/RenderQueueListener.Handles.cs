/*
 * Each managed render queue or render target listener owns a native wrapper object and a native
 * handle that Module1 links back to the managed instance, so native callbacks can reach it. The
 * constructor allocates both and registers the managed object on the handle. DestroyRealObject
 * frees the handle registration and then deletes the handle and the wrapper. The Do methods
 * forward queue start and end events to the overridable handlers, passing the skip or repeat flag
 * by reference.
 */
using System;

namespace Engine.Renderer
{
	public partial class RenderQueueListener
	{
		internal unsafe NativeListenerHandle* handle;

		protected unsafe RenderQueueListener()
		{
			realObject = Ogre.NativeHeap.New<WrapperRenderQueueListener>();
			handle = Module1.AllocListenerHandle( Ogre.NativeHeap.New<NativeListenerHandle>() );
			Module1.SetRenderQueueListener( handle, this );
			realObject->handle = handle;
		}

		unsafe void DestroyRealObject()
		{
			// After the first call realObject is null, so a second call does nothing.
			if( realObject == null )
				return;
			if( SceneManager.Instance != null )
				SceneManager.Instance.RemoveRenderQueueListener( this );
			Module1.FreeListenerHandle( handle );
			Ogre.NativeHeap.Delete( handle );
			Ogre.NativeHeap.Delete( realObject );
			handle = null;
			realObject = null;
		}

		internal void DoRenderQueueStarted( RenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
		{
			OnRenderQueueStarted( queueGroupId, invocation, ref skipThisInvocation );
		}

		internal void DoRenderQueueEnded( RenderQueueGroupID queueGroupId, string invocation, ref bool repeatThisInvocation )
		{
			OnRenderQueueEnded( queueGroupId, invocation, ref repeatThisInvocation );
		}
	}

	public partial class RenderTargetListener
	{
		internal unsafe NativeRenderTargetHandle* handle;

		protected unsafe RenderTargetListener()
		{
			realObject = Ogre.NativeHeap.New<WrapperRenderTargetListener>();
			handle = Module1.AllocRenderTargetHandle( Ogre.NativeHeap.New<NativeRenderTargetHandle>() );
			Module1.SetRenderTargetListener( handle, this );
			realObject->owner = handle->ptr;
		}

		unsafe void DestroyRealObject()
		{
			if( realObject == null )
				return;
			Module1.FreeRenderTargetHandle( handle );
			Ogre.NativeHeap.Delete( handle );
			Ogre.NativeHeap.Delete( realObject );
			handle = null;
			realObject = null;
		}
	}
}
