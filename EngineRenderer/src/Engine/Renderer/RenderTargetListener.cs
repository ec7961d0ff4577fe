using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	public partial class RenderTargetListener : IDisposable
	{
		/// <summary>
		/// Pointer to the native wrapper object, which is released through DestroyRealObject.
		/// </summary>
		internal unsafe WrapperRenderTargetListener* realObject;

		private void Release()
		{
			DestroyRealObject();
		}

		/// <summary>
		/// Empty default hooks, so a subclass overrides only the events it handles.
		/// </summary>
		public virtual void OnPreRenderTargetUpdate(RenderTargetEvent evt)
		{
		}

		public virtual void OnPostRenderTargetUpdate(RenderTargetEvent evt)
		{
		}

		public virtual void OnPreViewportUpdate(RenderTargetViewportEvent evt)
		{
		}

		public virtual void OnPostViewportUpdate(RenderTargetViewportEvent evt)
		{
		}

		public virtual void OnViewportAdded(RenderTargetViewportEvent evt)
		{
		}

		public virtual void OnViewportRemoved(RenderTargetViewportEvent evt)
		{
		}

		#region IDisposable Members

		/// <summary>
		/// Both branches call DestroyRealObject, so the flag does not change what gets released.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposeManagedResources)
		{
			if (disposeManagedResources)
			{
				DestroyRealObject();
			}
			else
			{
				DestroyRealObject();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// The runtime then skips any finalizer for this object, because cleanup has already
			// run.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
