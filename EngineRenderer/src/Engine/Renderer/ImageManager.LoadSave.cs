using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Engine.FileSystem;
using Engine.MathEx;
using DrawingPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Engine.Renderer
{
	public partial class ImageManager
	{
		/// <summary>
		/// Reads an image of the virtual file system (the formats System.Drawing reads: png, bmp,
		/// jpg, gif, tiff). Grey images give L8 (one byte per pixel), the others A8R8G8B8 (bytes
		/// B, G, R, A per pixel), rows top to bottom. False when the file can't be read.
		/// </summary>
		public static bool Load( string fileName, out byte[] data, out Vec2i size, out int depth, out PixelFormat format,
			out int numFaces, out int numMipmaps )
		{
			data = null;
			size = new Vec2i( 0, 0 );
			depth = 1;
			format = PixelFormat.A8R8G8B8;
			numFaces = 1;
			numMipmaps = 0;
			try
			{
				MemoryStream memory = new MemoryStream();
				using( Stream stream = VirtualFile.Open( fileName ) )
					stream.CopyTo( memory );
				using( Bitmap source = new Bitmap( memory ) )
				using( Bitmap bitmap = source.Clone( new Rectangle( 0, 0, source.Width, source.Height ), DrawingPixelFormat.Format32bppArgb ) )
				{
					size = new Vec2i( bitmap.Width, bitmap.Height );
					byte[] argb = new byte[ bitmap.Width * bitmap.Height * 4 ];
					BitmapData locked = bitmap.LockBits( new Rectangle( 0, 0, bitmap.Width, bitmap.Height ), ImageLockMode.ReadOnly,
						DrawingPixelFormat.Format32bppArgb );
					for( int y = 0; y < bitmap.Height; y++ )
						Marshal.Copy( locked.Scan0 + y * locked.Stride, argb, y * bitmap.Width * 4, bitmap.Width * 4 );
					bitmap.UnlockBits( locked );

					bool grey = true;
					for( int n = 0; n < argb.Length && grey; n += 4 )
						grey = argb[ n ] == argb[ n + 1 ] && argb[ n ] == argb[ n + 2 ] && argb[ n + 3 ] == 255;
					if( grey )
					{
						format = PixelFormat.L8;
						data = new byte[ argb.Length / 4 ];
						for( int n = 0; n < data.Length; n++ )
							data[ n ] = argb[ n * 4 ];
					}
					else
						data = argb;
				}
				return true;
			}
			catch( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Writes a single-face image to a real file, in the format its extension names (png,
		/// bmp, jpg, gif, tiff). L8 and A8 are written as grey, A8R8G8B8 / X8R8G8B8 from bytes B,
		/// G, R, A. False for other formats or on an error.
		/// </summary>
		public static bool Save( string fileName, byte[] data, Vec2i size, int depth, PixelFormat format, int numFaces,
			int numMipmaps )
		{
			ImageFormat imageFormat;
			switch( Path.GetExtension( fileName ).ToLowerInvariant() )
			{
			case ".png": imageFormat = ImageFormat.Png; break;
			case ".bmp": imageFormat = ImageFormat.Bmp; break;
			case ".jpg": case ".jpeg": imageFormat = ImageFormat.Jpeg; break;
			case ".gif": imageFormat = ImageFormat.Gif; break;
			case ".tif": case ".tiff": imageFormat = ImageFormat.Tiff; break;
			default: return false;
			}
			bool grey = format == PixelFormat.L8 || format == PixelFormat.A8;
			if( !grey && format != PixelFormat.A8R8G8B8 && format != PixelFormat.X8R8G8B8 )
				return false;
			try
			{
				byte[] argb = new byte[ size.X * size.Y * 4 ];
				for( int n = 0; n < size.X * size.Y; n++ )
				{
					for( int c = 0; c < 4; c++ )
						argb[ n * 4 + c ] = grey ? ( c == 3 ? (byte)255 : data[ n ] ) : data[ n * 4 + c ];
					if( format == PixelFormat.X8R8G8B8 )
						argb[ n * 4 + 3 ] = 255;
				}
				using( Bitmap bitmap = new Bitmap( size.X, size.Y, DrawingPixelFormat.Format32bppArgb ) )
				{
					BitmapData locked = bitmap.LockBits( new Rectangle( 0, 0, size.X, size.Y ), ImageLockMode.WriteOnly,
						DrawingPixelFormat.Format32bppArgb );
					for( int y = 0; y < size.Y; y++ )
						Marshal.Copy( argb, y * size.X * 4, locked.Scan0 + y * locked.Stride, size.X * 4 );
					bitmap.UnlockBits( locked );
					bitmap.Save( fileName, imageFormat );
				}
				return true;
			}
			catch( Exception )
			{
				return false;
			}
		}
	}
}
