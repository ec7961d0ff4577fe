/*
 * Base wrapper for native render targets. Init records the native pointer and registers the
 * wrapper in RendererWorld's table, keyed by that pointer. AddViewport creates native viewports
 * and keeps their wrappers. Dispose takes the viewports down first, then the table entry, then the
 * native target.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Base of render windows and render textures: a surface with viewports.
	/// </summary>
	public class RenderTarget : IDisposable
	{
		internal unsafe Ogre.RenderTarget* realRenderTarget;
		internal readonly List<Viewport> viewports = new List<Viewport>();

		internal unsafe void Init( Ogre.RenderTarget* realObject )
		{
			realRenderTarget = realObject;
			RendererWorld.Instance.renderTargets.Add( (IntPtr)realObject, this );
		}

		public unsafe Vec2i Size
		{
			get { return new Vec2i( realRenderTarget->width, realRenderTarget->height ); }
		}

		public IList<Viewport> Viewports
		{
			get { return viewports.AsReadOnly(); }
		}

		internal unsafe Viewport AddViewport( Camera camera )
		{
			Viewport viewport = new Viewport( realRenderTarget->addViewport( camera.realObject ), this, camera );
			viewports.Add( viewport );
			return viewport;
		}

		/// <summary>
		/// Called by the application when its window moved or changed size.
		/// </summary>
		public unsafe void _WindowMovedOrResized( bool fullScreen, Vec2i size )
		{
			// The stored size is overwritten, and every viewport marks its compositors for
			// rebuilding, which _RenderOneFrame does before it draws the next frame.
			Module1.SetFullScreen( (HackOgreRenderWindow*)realRenderTarget, fullScreen );
			realRenderTarget->width = size.X;
			realRenderTarget->height = size.Y;
			foreach( Viewport viewport in viewports )
				viewport.SetNeedRecreateCompositors();
		}

		protected virtual unsafe void Dispose( bool disposing )
		{
			if( realRenderTarget != null )
			{
				// Loops over a copy so that the loop stays valid if disposing a viewport removes
				// it from the list.
				foreach( Viewport viewport in viewports.ToArray() )
					viewport.Dispose();
				if( RendererWorld.Instance != null )
					RendererWorld.Instance.renderTargets.Remove( (IntPtr)realRenderTarget );
				realRenderTarget->destroy();
				realRenderTarget = null;
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}
}
