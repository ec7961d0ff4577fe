using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a manager for textures.
	/// </summary>
	public partial class TextureManager
	{
		internal static TextureManager instance;
		/// <summary>
		/// Gets the singleton instance of the texture manager.
		/// </summary>
		public static TextureManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Overloads default to a 2D texture type, -1 mipmaps and a scale of 1.0, then forward to
		/// the full overload.
		/// </summary>
		public Texture Load( string name )
		{
			return Load( name, Texture.Type.Type2D, -1 );
		}

		public Texture Load( string name, Texture.Type type )
		{
			return Load( name, type, -1 );
		}

		public Texture Load( string name, Texture.Type type, int numMipmaps )
		{
			return Load( name, type, numMipmaps, 1.0f );
		}

		public Texture Create( string name, Texture.Type type, Vec2i size, int depth,
			int numMipmaps, PixelFormat format )
		{
			return Create( name, type, size, depth, numMipmaps, format,
				Texture.Usage.Default );
		}

		/// <summary>
		/// Probes prefix0, prefix1, ... and returns the first name no texture uses; "Tex" gives
		/// "Tex0" when free, else "Tex1" and so on.
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			string newName = prefix + 0.ToString();

			if( TextureExists( newName ) )
			{
				int index = 0;
				do
				{
					index++;
					newName = prefix + index.ToString();
				}
				while( TextureExists( newName ) );
			}

			return newName;

		}
	}
}
