/*
 * Checks textures created in code and textures loaded from the image RendererRun writes. It covers
 * unique naming, locking to write and read pixels, reuse of an already loaded texture, and null
 * results for missing files.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class TextureTests
	{
		[Fact]
		public void CreatedTextureIsLockedWrittenAndReadBack()
		{
			using( new RendererRun() )
			{
				TextureManager manager = TextureManager.Instance;
				// While Dynamic0 exists, GetUniqueName moves its counter on to Dynamic1.
				string name = manager.GetUniqueName( "Dynamic" );
				Texture texture = manager.Create( name, Texture.Type.Type2D, new Vec2i( 4, 2 ), 1, 0, PixelFormat.A8R8G8B8 );
				Assert.Equal( "Dynamic0", texture.Name );
				Assert.Equal( "Dynamic1", manager.GetUniqueName( "Dynamic" ) );
				Assert.Equal( new Vec2i( 4, 2 ), texture.Size );

				HardwarePixelBuffer buffer = texture.GetBuffer();
				buffer.Lock( HardwareBuffer.LockOptions.Normal );
				PixelBox box = buffer.GetCurrentLock();
				// RowPitch is counted in pixels, 4 for this 4-pixel row. At 4 bytes per A8R8G8B8
				// pixel, the offset 4 * 4 = 16 bytes is the first pixel of the second row, the
				// bytes checked at read[16..19].
				Assert.Equal( 4, box.RowPitch );
				box.WriteData( box.RowPitch * 4, new byte[] { 1, 2, 3, 4 } );
				buffer.Unlock();

				byte[] read = new byte[ 32 ];
				// 32 bytes cover the whole 4 x 2 texture at 4 bytes a pixel.
				Marshal.Copy( texture.GetBuffer().Lock( HardwareBuffer.LockOptions.ReadOnly ), read, 0, 32 );
				texture.GetBuffer().Unlock();
				Assert.Equal( new byte[] { 1, 2, 3, 4 }, new[] { read[ 16 ], read[ 17 ], read[ 18 ], read[ 19 ] } );

				texture.Dispose();
				Assert.True( texture.IsDisposed() );
				Assert.False( manager.TextureExists( name ) );
			}
		}

		[Fact]
		public void ImageIsLoadedAsATwoDimensionalTexture()
		{
			using( new RendererRun() )
			{
				Texture texture = TextureManager.Instance.Load( "Image.png" );
				// Loading the same name again, this time with the type given, returns the same
				// object.
				Assert.Same( texture, TextureManager.Instance.Load( "Image.png", Texture.Type.Type2D ) );
				Assert.Equal( new Vec2i( 2, 1 ), texture.SourceSize );
				int[] pixels = new int[ 2 ];
				Marshal.Copy( texture.GetBuffer().Lock( HardwareBuffer.LockOptions.ReadOnly ), pixels, 0, 2 );
				// Pixel 1 is (40, 50, 60) at full alpha. Packed as one ARGB int that is
				// 0xff28323c.
				Assert.Equal( unchecked( (int)0xff28323c ), pixels[ 1 ] );
				Assert.Null( TextureManager.Instance.Load( "Missing.png" ) );
				Assert.Null( new TextureConverter().ConvertFrom( null, null, "Missing.png" ) );
			}
		}
	}
}
