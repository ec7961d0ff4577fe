/*
 * Wraps a native occlusion query pointer, owns it from construction, and frees it through
 * Module1.delete when disposed.
 */
using System;

namespace Engine.Renderer
{
	public class HardwareOcclusionQuery : IDisposable
	{
		internal unsafe Ogre.HardwareOcclusionQuery* realObject;

		/////////////////////////////////////////
		// .NET IDisposable implementation

		protected virtual void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Get rid of managed resources
				Release();
			}
			else
			{
				// Get rid of unmanaged resources
				Release();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		void Release()
		{
			Release_Impl();
		}

		unsafe void Release_Impl()
		{
			try
			{
				if( realObject != null )
				{
					// After renderer shutdown the native object is only logged, not deleted;
					// realObject is still set to null, so a later Dispose does nothing, and access
					// violations during release are swallowed.
					if( Module1.rendererShutdowned )
					{
						string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
						Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
					}
					else
						Module1.delete( realObject );
					realObject = null;
				}

			}
			catch( AccessViolationException )
			{
			}
		}

		internal unsafe HardwareOcclusionQuery( Ogre.HardwareOcclusionQuery* realObject )
		{
			this.realObject = realObject;
		}
	}
}
