/*
 * Converts decoded Theora Y/U/V planes into 4-byte-per-pixel images in an unmanaged buffer and
 * copies them into a dynamic 2D texture. OnInit must run first: it creates the texture, records
 * the format its lock reports, fills a frame-sized buffer with opaque black and uploads it. OnBlit
 * then builds fixed-point conversion tables on first use, converts the current frame buffer into
 * that same buffer, and calls UpdateTexture to upload it. Dispose releases the tables, the buffer
 * and the texture.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Engine;
using OggVorbisTheora.theora;

namespace TheoraVideo
{
	class TheoraVideoTexture : TheoraPlayback.TheoraDecoderBase
	{
		/// <summary>
		/// Bytes are written in blue, green, red, alpha order; alpha is set only once, to 255, in
		/// OnInit.
		/// </summary>
		private const int BytesPerPixel = 4;
		Vec2i size;

		unsafe byte* pixels;
		unsafe int* yTable;
		unsafe int* uToB;
		unsafe int* uToG;
		unsafe int* vToG;
		unsafe int* vToR;

		Texture texture;
		PixelFormat textureFormat;

		public Texture GetTexture() { return texture; }

		/// <summary>
		/// Each pointer or reference is nulled after release, so a repeated call skips it.
		/// </summary>
		public override unsafe void Dispose()
		{
			// All five tables are allocated together, so checking one covers them all.
			if( yTable != null )
			{
				Marshal.FreeHGlobal( (System.IntPtr)yTable );
				Marshal.FreeHGlobal( (System.IntPtr)uToB );
				Marshal.FreeHGlobal( (System.IntPtr)uToG );
				Marshal.FreeHGlobal( (System.IntPtr)vToG );
				Marshal.FreeHGlobal( (System.IntPtr)vToR );

				yTable = null;
				uToB = null;
				uToG = null;
				vToG = null;
				vToR = null;
			}

			if( pixels != null )
			{
				Marshal.FreeHGlobal( (System.IntPtr)pixels );
				pixels = null;
			}

			if( texture != null )
			{
				texture.Dispose();
				texture = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Returns the smallest power of two not below value, e.g. 320 gives 512 and 256 gives 256;
		/// values of 1 or less give 1.
		/// </summary>
		int NextPowerOfTwo( int value )
		{
			int p = 1;
			for( ; value > p; p *= 2 ) ;
			return p;
		}

		protected sealed override unsafe void OnInit( Vec2i frameSize )
		{
			size = frameSize;
			// The texture can be larger than the frame; only its top-left size.X by size.Y region
			// is ever written.
			Vec2i textureSize = new Vec2i( NextPowerOfTwo( frameSize.X ), NextPowerOfTwo( frameSize.Y ) );

			texture = TextureManager.Instance.Create( TextureManager.Instance.GetUniqueName( StringHelpers.DecodeBase64Unicode( @"VgBpAGQAZQBvAEIAbwB4AFQAZQB4AHQAdQByAGUA" ) ), Texture.Type.Type2D,
				textureSize, 1, 0, PixelFormat.A8R8G8B8, Texture.Usage.DynamicWriteOnly );
			HardwarePixelBuffer hardwarePixelBuffer = texture.GetBuffer();
			hardwarePixelBuffer.Lock( HardwareBuffer.LockOptions.Discard );
			PixelBox pixelBox = hardwarePixelBuffer.GetCurrentLock();

			textureFormat = pixelBox.Format;
			hardwarePixelBuffer.Unlock();

			// With any other format OnBlit returns early, so the texture keeps the black image
			// uploaded below.
			if( ( textureFormat != PixelFormat.A8R8G8B8 ) )
			{
				Log.Warning( StringHelpers.DecodeBase64Unicode( @"TwBnAGcAVgBpAGQAZQBvAEQAcgBpAHYAZQByADoAIABsAG8AYwBrACAAdABlAHgAdAB1AHIAZQAgAGYAbwByAG0AYQB0ACAAIQA9ACAAUABpAHgAZQBsAEYAbwByAG0AYQB0AC4AQQA4AFIAOABHADgAQgA4ACAAKAB7ADAAfQApAA==" ), textureFormat.ToString() );
			}

			int byteCount = frameSize.X * frameSize.Y * BytesPerPixel;
			pixels = (byte*)Marshal.AllocHGlobal( byteCount );
			int i = 0;
			for( int j = 0; j < frameSize.X * frameSize.Y; j++ )
			{
				pixels[i] = 0;
				pixels[i + 1] = 0;
				pixels[i + 2] = 0;
				pixels[i + 3] = 255;
				i += BytesPerPixel;
			}

			UpdateTexture();
		}

		protected sealed override unsafe void OnBlit()
		{
			if( texture == null )
				return;

			if( textureFormat != PixelFormat.A8R8G8B8 )
				return;

			InitializeTables();

			int offset = 0;
			// offset2 starts one output row below offset, because each pass fills two rows that
			// share one chroma row.
			int offset2 = BytesPerPixel * size.X;

			int width = GetFrameBuffer().y_width;
			int height = GetFrameBuffer().y_height;
			if( width > size.X )
				width = size.X;
			int yStride = GetFrameBuffer().y_stride;
			int uvStride = GetFrameBuffer().uv_stride;
			byte* yRow = (byte*)GetFrameBuffer().y;
			byte* uRow = (byte*)GetFrameBuffer().u;
			byte* vRow = (byte*)GetFrameBuffer().v;
			byte* yRow2 = yRow + yStride;

			int rowSkip = size.X * BytesPerPixel;
			// Width is still the full luma width here, so this skips from the end of one consumed
			// row to the start of the row two below, e.g. stride 640 and width 320 gives 960.
			int yAdvance = yStride * 2 - width;
			// A negative height marks a bottom-up image: reading starts at the last rows and the
			// luma and chroma strides run backwards.
			if( height < 0 )
			{
				height = -height;
				if( height > size.Y )
					height = size.Y;
				yRow = yRow + ( height - 1 ) * yStride;
				uRow = uRow + ( height / 2 - 1 ) * uvStride;
				vRow = vRow + ( height / 2 - 1 ) * uvStride;
				yRow2 = yRow - yStride;
				yAdvance = -width - yStride * 2;
				uvStride = -uvStride;
			}
			else if( height > size.Y )
			{
				height = size.Y;
			}

			// Each inner step writes a 2x2 block sharing one U and V sample; with an odd width or
			// height the last column or row is not written.
			height >>= 1;
			width >>= 1;

			int rows = height;
			while( rows > 0 )
			{
				for( int i = 0; i < width; i++ )
				{
					int u = uRow[ i ];
					int v = vRow[ i ];
					// Table entries carry 13 fractional bits, so each sum is shifted right by 13
					// before clamping.
					int lum = yTable[ *yRow ];
					int red = vToR[ v ];
					int green = uToG[ u ] + vToG[ v ];
					int blue = uToB[ u ];
					yRow++;

					pixels[ offset + 2 ] = Clamp( ( lum + red ) >> 13 );
					pixels[ offset + 1 ] = Clamp( ( lum - green ) >> 13 );
					pixels[ offset ] = Clamp( ( lum + blue ) >> 13 );

					lum = yTable[ *yRow ];
					pixels[ offset + BytesPerPixel + 2 ] = Clamp( ( lum + red ) >> 13 );
					pixels[ offset + BytesPerPixel + 1 ] = Clamp( ( lum - green ) >> 13 );
					pixels[ offset + BytesPerPixel ] = Clamp( ( lum + blue ) >> 13 );
					yRow++;

					lum = yTable[ *yRow2 ];
					pixels[ offset2 + 2 ] = Clamp( ( lum + red ) >> 13 );
					pixels[ offset2 + 1 ] = Clamp( ( lum - green ) >> 13 );
					pixels[ offset2 ] = Clamp( ( lum + blue ) >> 13 );
					yRow2++;

					lum = yTable[ *yRow2 ];
					pixels[ offset2 + BytesPerPixel + 2 ] = Clamp( ( lum + red ) >> 13 );
					pixels[ offset2 + BytesPerPixel + 1 ] = Clamp( ( lum - green ) >> 13 );
					pixels[ offset2 + BytesPerPixel ] = Clamp( ( lum + blue ) >> 13 );
					yRow2++;

					// Two pixels of four bytes each.
					offset += 8;
					offset2 += 8;
				}

				// Skips the row the other offset just wrote.
				offset += rowSkip;
				offset2 += rowSkip;
				yRow += yAdvance;
				yRow2 += yAdvance;
				uRow = uRow + uvStride;
				vRow = vRow + uvStride;
				rows--;
			}

			UpdateTexture();
		}

		public unsafe void UpdateTexture()
		{
			if( texture != null )
			{
				if( !texture.IsDisposed() )
				{
					HardwarePixelBuffer hardwarePixelBuffer = texture.GetBuffer();
					hardwarePixelBuffer.Lock( HardwareBuffer.LockOptions.Discard );
					PixelBox pixelBox = hardwarePixelBuffer.GetCurrentLock();

					byte* ptr = pixels;
					for( int i = 0; i < size.Y; i++ )
					{
						// The destination offset treats RowPitch as a count of pixels, multiplying
						// it by four bytes.
						pixelBox.WriteDataUnmanaged( ( i * pixelBox.RowPitch * BytesPerPixel ),
							new System.IntPtr( ptr ), size.X * BytesPerPixel );
						ptr = (byte*)( (int*)ptr + size.X );
					}

					hardwarePixelBuffer.Unlock();
				}
			}
		}

		/// <summary>
		/// Branchless clamp to 0..255: 300 gives 255, 100 gives 100, -20 gives 0.
		/// </summary>
		byte Clamp( int value )
		{
			value -= 255;
			value = -( 255 + ( value >> 31 & value ) );
			return (byte)( -( value >> 31 & value ) );
		}

		unsafe void InitializeTables()
		{
			if( yTable == null )
			{
				// 1024 bytes hold 256 ints, one entry per byte value.
				yTable = (int*)Marshal.AllocHGlobal( 1024 );
				uToB = (int*)Marshal.AllocHGlobal( 1024 );
				uToG = (int*)Marshal.AllocHGlobal( 1024 );
				vToG = (int*)Marshal.AllocHGlobal( 1024 );
				vToR = (int*)Marshal.AllocHGlobal( 1024 );

				int scale = 1 << 13;
				for( int i = 0; i < 256; i++ )
				{
					int chroma = i - 128;
					// Example: Y 235 with U and V 128 gives 2088381, which shifts down to 254 on
					// every channel.
					yTable[ i ] = (int)( ( 1.164 * scale + 0.5 ) * ( i - 16 ) );
					vToR[ i ] = (int)( ( 1.596 * scale + 0.5 ) * chroma );
					uToG[ i ] = (int)( ( 0.391 * scale + 0.5 ) * chroma );
					vToG[ i ] = (int)( ( 0.813 * scale + 0.5 ) * chroma );
					uToB[ i ] = (int)( ( 2.018 * scale + 0.5 ) * chroma );
				}
			}
		}

		public Vec2i GetSize() { return size; }
	}
}
