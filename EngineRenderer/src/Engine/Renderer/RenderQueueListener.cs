/*
 * Wraps a native render queue listener held through an unmanaged pointer. It gives subclasses
 * empty hooks to override for the start and end of each render queue group, and each hook has a
 * ref flag to skip or repeat that invocation. Disposal and the private destructor routine both
 * release the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	/// <summary>
	/// Receives notifications when render queue groups are started and ended.
	/// </summary>
	public partial class RenderQueueListener : IDisposable
	{
		internal unsafe WrapperRenderQueueListener* realObject;

		///////////////////////////////////////////

		private void __dtor()
		{
			DestroyRealObject();
		}

		///////////////////////////////////////////

		protected virtual void OnRenderQueueStarted( RenderQueueGroupID queueGroupId, string invocation,
			ref bool skipThisInvocation )
		{
		}

		///////////////////////////////////////////

		protected virtual void OnRenderQueueEnded( RenderQueueGroupID queueGroupId, string invocation,
			ref bool repeatThisInvocation )
		{
		}

		///////////////////////////////////////////

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			DestroyRealObject();
		}

		public void Dispose()
		{
			Dispose( true );
			// Finalization is suppressed once disposal has already released the native object.
			GC.SuppressFinalize( this );
		}

	}
}
