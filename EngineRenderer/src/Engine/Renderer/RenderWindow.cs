using System;
using System.Windows.Forms;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a rendering surface. Typically this is a window that is on the desktop, but it could be another type of surface such as a texture.
	/// </summary>
	public class RenderWindow : RenderTarget
	{
		internal unsafe Ogre.RenderWindow* realObject;

		/// <summary>
		/// Init runs before realObject is stored; if it throws, the base part is disposed so a
		/// half-built window does not stay registered as a render target.
		/// </summary>
		internal unsafe RenderWindow( Ogre.RenderWindow* realObject )
		{
			bool ok = false;
			try
			{
				Init( (Ogre.RenderTarget*)realObject );
				this.realObject = realObject;

				ok = true;
			}
			finally { if( !ok ) base.Dispose( true ); }
		}

		void DisposeHelperWithoutDispose()
		{
			DisposeHelper();
		}

		unsafe void DisposeHelper()
		{
			if( realObject != null )
			{
				// Disposing after the renderer shut down means the native window is already gone;
				// this is logged as fatal but the pointer is still cleared.
				if( RendererWorld.rendererShutdowned )
				{
					string functionName = System.Reflection.MethodInfo.GetCurrentMethod().Name;
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", functionName );
				}

				// Clearing the pointer makes a second dispose a no-op.
				realObject = (Ogre.RenderWindow*)IntPtr.Zero;
			}
		}

		protected override void Dispose( bool disposing )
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
