using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class HardwarePixelBuffer
	{
		/// <summary>Wraps a texture surface; the texture owns the native buffer.</summary>
		internal unsafe HardwarePixelBuffer( Ogre.HardwarePixelBufferSharedPtr* pointer )
		{
			pRealObjectPtr = pointer;
			renderTargets = new Dictionary<int, RenderTexture>();
			Init( (Ogre.HardwareBuffer*)pointer->getPointer() );
		}

		/// <summary>Drops the link to the native buffer and the render targets made on it.</summary>
		void ReleaseRenderTargets()
		{
			foreach( RenderTexture target in renderTargets.Values )
				target.Dispose();
			renderTargets.Clear();
			unsafe
			{
				pRealObjectPtr = null;
			}
		}

		/// <summary>The render texture over one slice of the surface, made on first request.</summary>
		public unsafe RenderTexture GetRenderTarget( int slice )
		{
			RenderTexture target;
			if( !renderTargets.TryGetValue( slice, out target ) )
			{
				Ogre.HardwarePixelBuffer* buffer = pRealObjectPtr->getPointer();
				target = new RenderTexture( Ogre.RenderTexture.New( buffer->width, buffer->height ) );
				renderTargets.Add( slice, target );
			}
			return target;
		}
	}
}
