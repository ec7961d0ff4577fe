/*
 * Wraps a native billboard chain. It keeps its own typed pointer next to the base MovableObject
 * pointer, and Init sets both. Dispose sends explicit disposal and finalization to separate core
 * methods, then always finishes in the base class. Both core methods only clear the typed pointer
 * and make no native call.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	public class BillboardChain : MovableObject
	{
		internal unsafe Ogre.BillboardChain* realObject;

		private unsafe void DisposeCore()
		{
			if (realObject != null)
			{
				// Disposing after renderer shutdown is logged as fatal, but the pointer is still
				// cleared.
				if (Module1.rendererShutdowned)
				{
					string name = System.Reflection.MethodBase.GetCurrentMethod().Name;
					Log.Fatal("Renderer: Dispose after Shutdown: {0}()", name);
				}
				realObject = null;
			}
		}

		private unsafe void FinalizeCore()
		{
			if (realObject != null)
			{
				if (Module1.rendererShutdowned)
				{
					string name = System.Reflection.MethodBase.GetCurrentMethod().Name;
					Log.Fatal("Renderer: Dispose after Shutdown: {0}()", name);
				}
				realObject = null;
			}
		}

		internal unsafe void Init(Ogre.BillboardChain* realObject, MovableObject.MovableTypes movableType)
		{
			this.realObject = realObject;
			// The base receives the same native address, cast to its own pointer type.
			base.Init((Ogre.MovableObject*)realObject, movableType);
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeCore();
				}
				finally
				{
					// The finally block runs base disposal even if the core step throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					FinalizeCore();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		public enum TexCoordDirection
		{
			V = 1,
			U = 0
		}
	}
}
