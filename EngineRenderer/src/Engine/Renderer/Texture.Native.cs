using System;
using System.Reflection;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class Texture
	{
		internal unsafe Texture( Ogre.TexturePtr* pRealObjectPtr )
		{
			this.pRealObjectPtr = pRealObjectPtr;
		}

		unsafe Ogre.Texture* RealTexture
		{
			get { return pRealObjectPtr->get(); }
		}

		/// <summary>
		/// The size of the texture in video memory.
		/// </summary>
		public unsafe Vec2i Size
		{
			get { return new Vec2i( RealTexture->width, RealTexture->height ); }
		}

		/// <summary>
		/// The size of the source image; it differs from Size when the image was resized on load.
		/// </summary>
		public unsafe Vec2i SourceSize
		{
			get { return new Vec2i( RealTexture->srcWidth, RealTexture->srcHeight ); }
		}

		/// <summary>
		/// The pixel buffer of a face and mipmap level, made once and kept.
		/// </summary>
		public unsafe HardwarePixelBuffer GetBuffer( int face, int mipmap )
		{
			int key = face * 256 + mipmap;
			HardwarePixelBuffer buffer;
			if( !buffers.TryGetValue( key, out buffer ) )
			{
				Ogre.HardwarePixelBufferSharedPtr* ptr = RealTexture->getBuffer( face, mipmap );
				if( ptr == null )
					return null;
				buffer = new HardwarePixelBuffer( ptr );
				buffers.Add( key, buffer );
			}
			return buffer;
		}

		unsafe void CheckDispose()
		{
			if( pRealObjectPtr == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );
			foreach( HardwarePixelBuffer buffer in buffers.Values )
				buffer.Dispose();
			buffers.Clear();
			TextureManager manager = TextureManager.Instance;
			if( manager != null )
			{
				string name = Name;
				manager.loadedTextures.Remove( name );
				manager.createdTextures.Remove( name );
				foreach( GuiRenderer guiRenderer in RendererWorld.Instance.guiRenderers )
					guiRenderer.RemoveCachedTexture( this );
			}
			Ogre.TextureManager.remove( pRealObjectPtr );
			pRealObjectPtr = null;
			disposed = true;
		}
	}

	public partial class TextureManager
	{
		internal static void Init()
		{
			System.Diagnostics.Trace.Assert( instance == null );
			instance = new TextureManager();
			RenderSystem.Instance.RenderSystemEvent += instance.RenderSystemEvent;
		}

		internal void ShutdownInternal()
		{
			RenderSystem.Instance.RenderSystemEvent -= RenderSystemEvent;
			whiteTexture = null;
			foreach( Texture texture in new System.Collections.Generic.List<Texture>( loadedTextures.Values ) )
				texture.Dispose();
			foreach( Texture texture in new System.Collections.Generic.List<Texture>( createdTextures.Values ) )
				texture.Dispose();
		}

		/// <summary>
		/// Loads an image file as a texture, once per name; null when it cannot be read.
		/// </summary>
		public unsafe Texture Load( string name, Texture.Type type, int numMipmaps, float gamma )
		{
			Texture texture;
			if( loadedTextures.TryGetValue( name, out texture ) )
				return texture;
			Ogre.TexturePtr* ptr = Ogre.TextureManager.load( name, (int)type, numMipmaps, gamma );
			if( ptr == null )
				return null;
			return AddLoaded( ptr );
		}

		/// <summary>
		/// Creates an empty texture to be filled through its buffers; null when the name is taken.
		/// </summary>
		public unsafe Texture Create( string name, Texture.Type type, Vec2i size, int depth, int numMipmaps,
			PixelFormat format, Texture.Usage usage )
		{
			if( TextureExists( name ) )
				return null;
			Ogre.TexturePtr* ptr = Ogre.TextureManager.create( name, (int)type, size.X, size.Y, depth, numMipmaps,
				format, (int)usage );
			Texture texture = new Texture( ptr );
			createdTextures.Add( name, texture );
			return texture;
		}

		public unsafe bool TextureExists( string name )
		{
			return loadedTextures.ContainsKey( name ) || createdTextures.ContainsKey( name ) ||
				Ogre.TextureManager.getByName( name ) != null;
		}
	}
}
