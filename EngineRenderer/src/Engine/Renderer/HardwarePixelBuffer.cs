using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


namespace Engine.Renderer
{
	/// <summary>
	/// Структура PixelBox хранит информацию о положении, размере и формате
	/// пиксельных данных.
	/// </summary>
	public class PixelBox
	{
		internal unsafe Ogre.PixelBox* realObject;

		//Format of this buffer.
		public unsafe PixelFormat Format
		{
			get { return realObject->format; }
		}

		//The number of pixels between one row and the next.
		public unsafe int RowPitch
		{
			get { return realObject->rowPitch; }
		}

		//The number of pixels between one slice and the next.
		public unsafe int SlicePitch
		{
			get { return realObject->slicePitch; }
		}

		//write data
		public unsafe void WriteData( int position, byte[] buffer )
		{
			// position is a byte offset from the start of the locked data, and the whole of buffer
			// is copied from there.
			IntPtr destination = (IntPtr)( (byte*)realObject->data + position );
			Marshal.Copy( buffer, 0, destination, buffer.Length );
		}

		internal unsafe PixelBox( Ogre.PixelBox* realObject )
		{
			this.realObject = realObject;
		}
	}

	/// <summary>
	/// Defines an abstraction of the hardware pixel buffer, which may be a texture surface, a 
	/// render buffer, or other format.
	/// </summary>
	public partial class HardwarePixelBuffer : HardwareBuffer
	{
		//The OGRE object
		internal unsafe Ogre.HardwarePixelBufferSharedPtr* pRealObjectPtr;

		internal readonly Dictionary<int, RenderTexture> renderTargets;

		private void Destroy()
		{
			ReleaseRenderTargets();
		}

		/// <summary>
		/// Both paths release the render targets first; the base Dispose runs in finally so it still
		/// happens if releasing throws.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					Destroy();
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
					ReleaseRenderTargets();
				}
				finally
				{
					base.Dispose( false );
				}
			}
		}

		public RenderTexture GetRenderTarget()
		{
			// Shorthand for the render target at index 0.
			return GetRenderTarget( 0 );
		}

		public unsafe PixelBox GetCurrentLock()
		{
			// The wrapper only stores the engine's pointer and never frees it, so the engine keeps
			// ownership of the lock.
			return new PixelBox( pRealObjectPtr->getPointer()->getCurrentLock() );
		}

		public unsafe void BlitToMemory( PixelBox destination )
		{
			pRealObjectPtr->getPointer()->blitToMemory( destination.realObject );
		}
	}
}
