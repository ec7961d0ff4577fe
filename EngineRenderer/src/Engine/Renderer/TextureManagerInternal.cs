/*
 * Internal texture manager state. Loaded textures are wrapped once per native resource name. A
 * lazily created 4x4 white texture has every byte set to 255, and its pixels are rewritten
 * whenever the render system reports DeviceRestored.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a manager for textures.
	/// </summary>
	public partial class TextureManager
	{
		internal readonly Dictionary<string, Texture> loadedTextures = new Dictionary<string, Texture>();
		internal readonly Dictionary<string, Texture> createdTextures = new Dictionary<string, Texture>();

		internal TextureManager()
		{
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		unsafe internal Texture AddLoaded( Ogre.TexturePtr* realObjectPtr )
		{
			Texture texture = null;

			bool isNull; unsafe { isNull = ( *realObjectPtr ).IsNull; };
			System.Diagnostics.Trace.Assert( !isNull );
			string name; unsafe { name = new string( ( *realObjectPtr ).get()->Resource.mName ); };

			// Textures are keyed by the native resource name, so if a wrapper for that name exists
			// it is returned and no new wrapper is made for the passed pointer.
			if( !loadedTextures.TryGetValue( name, out texture ) )
			{
				texture = new Texture( realObjectPtr );
				loadedTextures.Add( name, texture );
				texture.loaded = true;
			};

			return texture;
		}

		internal void RenderSystemEvent( string name )
		{
			if( name == "DeviceRestored" )
				UpdateWhiteTexture();
		}

		internal Texture GetWhiteTexture()
		{
			if( whiteTexture == null )
			{
				var textureName = instance.GetUniqueName( "GuiRendererTextureBugFix" );
				var size = new Vec2i( 4, 4 );
				// The texture is 4x4 with depth 1 and 0 mipmaps, and it is filled right after
				// creation.
				whiteTexture = instance.Create( textureName, Texture.Type.Type2D, size, 1, 0,
					PixelFormat.X8R8G8B8, Texture.Usage.Default );
				UpdateWhiteTexture();
			}

			return whiteTexture;
		}

		internal Texture whiteTexture;

		unsafe internal void UpdateWhiteTexture()
		{
			var texture = whiteTexture;
			if( texture != null )
			{
				var buffer = texture.GetBuffer( 0, 0 );
				// The buffer must be locked before getCurrentLock supplies the pixel box written
				// below, and it stays locked until Unlock.
				buffer.Lock( HardwareBuffer.LockOptions.Normal );

				var pixelBox = new PixelBox( ( *buffer.pRealObjectPtr ).get()->getCurrentLock() );
				var whitePixel = new byte[ 16 ];
				for( int nCountX = 0; nCountX < whitePixel.Length; nCountX++ )
					whitePixel[ nCountX ] = 255;
				for( int nCountY = 0; nCountY < 4; nCountY++ )
				{
					// Multiplication binds before the shift, so each row's 16 bytes (four 4-byte
					// X8R8G8B8 pixels) start at rowPitch * row * 4; with rowPitch 4, row 2 starts
					// at byte 32.
					unsafe { pixelBox.WriteData( pixelBox.realObject->rowPitch * nCountY << 2, whitePixel ); };
				}

				buffer.Unlock();
			}
		}
	}
}
