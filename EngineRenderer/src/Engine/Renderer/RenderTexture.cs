/*
 * Wraps a native render texture as a RenderTarget and holds the native pointer until disposal.
 * Disposing after renderer shutdown is logged as fatal, and the pointer is cleared either way.
 */
#region Using directives

using System.Runtime.InteropServices;

#endregion

namespace Engine.Renderer
{
	public class RenderTexture : RenderTarget
	{
		internal unsafe Ogre.RenderTexture* realObject;

		internal unsafe RenderTexture( Ogre.RenderTexture* realObject )
		{
			try
			{
				// The base is set up first, so the pointer is stored only once that succeeds.
				Init( (Ogre.RenderTarget*)realObject );
				this.realObject = realObject;
			}
			catch
			{
				// A failed Init releases the base state before the exception is rethrown.
				base.Dispose( true );
				throw;
			}
		}

		void DisposeHelperWithoutDispose()
		{
			DisposeHelper();
		}

		unsafe void DisposeHelper()
		{
			if( realObject != null )
			{
				if( RendererGlobals.rendererShutdowned )
				{
					string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
				}
				realObject = null;
			}
		}

		protected override void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if( disposing )
			{
				try
				{
					DisposeHelperWithoutDispose();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				try
				{
					DisposeHelper();
				}
				finally
				{
					base.Dispose( false );
				}
			}
		}
	}

}
