// Stands in for the native renderer (Ogre): materials with their techniques and passes, the
// material manager (with the built-in BaseWhite material and the materials of the .material
// scripts), textures with their pixel buffers and the texture manager.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Engine.FileSystem;
using Engine.Renderer;

namespace Ogre
{
	internal unsafe partial struct MaterialPtr
	{
		/// <summary>
		/// Materials, techniques and passes are unmanaged blocks whose child lists live in managed
		/// state. The manager builds the materials of the .material scripts on the first lookup.
		/// Textures keep one pixel buffer per face and level, made on demand and freed on removal.
		/// </summary>
		public Material* pointer;
	}

	/// <summary>The same layout as MaterialPtr: a reference to a material.</summary>
	internal unsafe partial struct NativeMaterialRef
	{
		public Material* pointer;
	}

	internal unsafe partial struct Pass
	{
		public Technique* parent;
	}

	internal unsafe partial struct Technique
	{
		public Material* parent;
		public sbyte* name;

		internal class Passes
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		public static List<IntPtr> GetPasses( Technique* technique )
		{
			return NativeHeap.GetState<Passes>( technique ).list;
		}

		public Pass* getPass( ushort index )
		{
			fixed( Technique* p = &this )
				return (Pass*)GetPasses( p )[ index ];
		}

		public Pass* createPass()
		{
			fixed( Technique* p = &this )
			{
				Pass* pass = NativeHeap.New<Pass>();
				pass->parent = p;
				GetPasses( p ).Add( (IntPtr)pass );
				return pass;
			}
		}

		public void removePass( ushort index )
		{
			fixed( Technique* p = &this )
			{
				NativeHeap.Delete( (void*)GetPasses( p )[ index ] );
				GetPasses( p ).RemoveAt( index );
			}
		}
	}

	internal unsafe partial struct Material
	{
		public sbyte* name;
		/// <summary>The script file the material came from.</summary>
		public sbyte* origin;

		internal class Techniques
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		List<IntPtr> TechniqueList
		{
			get { fixed( Material* p = &this ) return NativeHeap.GetState<Techniques>( p ).list; }
		}

		public ushort getNumTechniques()
		{
			return (ushort)TechniqueList.Count;
		}

		public Technique* getTechnique( ushort index )
		{
			return index < TechniqueList.Count ? (Technique*)TechniqueList[ index ] : null;
		}

		public Technique* createTechnique()
		{
			fixed( Material* p = &this )
			{
				Technique* technique = NativeHeap.New<Technique>();
				technique->parent = p;
				technique->name = NativeHeap.CString( "" );
				TechniqueList.Add( (IntPtr)technique );
				return technique;
			}
		}

		/// <summary>Ogre's built-in default material: one technique with one pass.</summary>
		public static void CreateBaseWhite()
		{
			MaterialManager.getSingleton()->create( "BaseWhite", "" )->createTechnique()->createPass();
		}

		public static void Destroy( Material* material )
		{
			foreach( IntPtr technique in NativeHeap.GetState<Techniques>( material ).list )
			{
				foreach( IntPtr pass in Technique.GetPasses( (Technique*)technique ) )
					NativeHeap.Delete( (void*)pass );
				NativeHeap.Delete( (void*)technique );
			}
			NativeHeap.Delete( material );
		}
	}

	internal unsafe partial struct MaterialManager
	{
		public uint defaultAnisotropy;
		public int defaultTextureFiltering;

		static MaterialManager* singleton;
		static readonly Dictionary<string, IntPtr> materials = new Dictionary<string, IntPtr>();
		static bool scriptsParsed;

		public static MaterialManager* getSingleton()
		{
			if( singleton == null )
			{
				singleton = NativeHeap.New<MaterialManager>();
				singleton->defaultAnisotropy = 1;
				singleton->defaultTextureFiltering = (int)TextureFilterOptions.Bilinear;
			}
			return singleton;
		}

		public Material* create( string name, string origin )
		{
			Material* material = NativeHeap.New<Material>();
			material->name = NativeHeap.CString( name );
			material->origin = NativeHeap.CString( origin );
			materials[ name ] = (IntPtr)material;
			return material;
		}

		/// <summary>The material of that name; the .material scripts are parsed on the first lookup.</summary>
		public Material* getByName( string name )
		{
			if( !scriptsParsed )
			{
				scriptsParsed = true;
				foreach( string file in VirtualDirectory.GetFiles( "", "*.material", SearchOption.AllDirectories ) )
					ParseScript( file );
			}
			IntPtr p;
			return name != null && materials.TryGetValue( name, out p ) ? (Material*)p : null;
		}

		/// <summary>Creates the materials of a script with their techniques and passes, by the nesting of the braces.</summary>
		void ParseScript( string file )
		{
			Material* material = null;
			Technique* technique = null;
			string pending = null;
			int depth = 0;
			foreach( string rawLine in System.Text.Encoding.UTF8.GetString( MeshLoader.ReadResource( file ) ).Split( '\n' ) )
			{
				string line = rawLine.Trim();
				string[] words = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
				if( line == "{" )
				{
					depth++;
					// Only technique and pass blocks become objects, and every other line of a
					// material script is skipped, whereas Ogre applies those settings.
					if( pending == "technique" && material != null && depth == 2 )
						technique = material->createTechnique();
					else if( pending == "pass" && technique != null && depth == 3 )
						technique->createPass();
				}
				else if( line == "}" )
				{
					depth--;
					if( depth == 0 )
						material = null;
					if( depth <= 1 )
						technique = null;
				}
				else if( words.Length != 0 )
				{
					pending = words[ 0 ];
					if( words[ 0 ] == "material" && depth == 0 && words.Length >= 2 && !materials.ContainsKey( words[ 1 ] ) )
						material = create( words[ 1 ], file );
				}
			}
		}

		public static void Clear()
		{
			foreach( IntPtr material in materials.Values )
				Material.Destroy( (Material*)material );
			materials.Clear();
			scriptsParsed = false;
			NativeHeap.Delete( singleton );
			singleton = null;
		}
	}

	internal unsafe partial struct Resource
	{
		public sbyte* mName;
	}

	internal unsafe partial struct Texture
	{
		public Resource Resource;
		public int type;
		public int width, height, depth;
		public int srcWidth, srcHeight;
		public int numMipmaps;
		public PixelFormat format;
		public int usage;

		internal class Buffers
		{
			public readonly Dictionary<int, IntPtr> map = new Dictionary<int, IntPtr>();
		}

		/// <summary>The buffer of a face and level, made on first use; null past the last face or level.</summary>
		public HardwarePixelBufferSharedPtr* getBuffer( int face, int mipmap )
		{
			// Ogre throws for a face or mipmap index out of range, whereas this stub returns null.
			if( face >= ( type == (int)Engine.Renderer.Texture.Type.CubeMap ? 6 : 1 ) || mipmap > Math.Max( numMipmaps, 0 ) )
				return null;
			fixed( Texture* p = &this )
			{
				Dictionary<int, IntPtr> map = NativeHeap.GetState<Buffers>( p ).map;
				IntPtr result;
				if( !map.TryGetValue( face * 256 + mipmap, out result ) )
				{
					HardwarePixelBufferSharedPtr* ptr = NativeHeap.New<HardwarePixelBufferSharedPtr>();
					// Width and height halve per level with a floor of 1 (256 wide, level 3: 32),
					// but depth does not, whereas Ogre also halves a volume texture's depth.
					ptr->pointer = HardwarePixelBuffer.New( Math.Max( width >> mipmap, 1 ), Math.Max( height >> mipmap, 1 ),
						Math.Max( depth, 1 ), format, usage );
					map[ face * 256 + mipmap ] = result = (IntPtr)ptr;
				}
				return (HardwarePixelBufferSharedPtr*)result;
			}
		}
	}

	internal unsafe partial struct TexturePtr
	{
		public Texture* pointer;

		public bool IsNull
		{
			get { return pointer == null; }
		}

		public Texture* get()
		{
			return pointer;
		}
	}

	internal static unsafe class TextureManager
	{
		static readonly Dictionary<string, IntPtr> textures = new Dictionary<string, IntPtr>();

		public static Texture* getByName( string name )
		{
			IntPtr p;
			return textures.TryGetValue( name, out p ) ? ( (TexturePtr*)p )->pointer : null;
		}

		public static TexturePtr* create( string name, int type, int width, int height, int depth, int numMipmaps,
			PixelFormat format, int usage )
		{
			Texture* texture = NativeHeap.New<Texture>();
			texture->Resource.mName = NativeHeap.CString( name );
			texture->type = type;
			texture->width = texture->srcWidth = width;
			texture->height = texture->srcHeight = height;
			texture->depth = depth;
			texture->numMipmaps = numMipmaps;
			texture->format = format;
			texture->usage = usage;
			TexturePtr* ptr = NativeHeap.New<TexturePtr>();
			ptr->pointer = texture;
			textures[ name ] = (IntPtr)ptr;
			return ptr;
		}

		/// <summary>Decodes the image file into an A8R8G8B8 texture; null when it is missing or not an image.</summary>
		public static TexturePtr* load( string name, int type, int numMipmaps, float gamma )
		{
			byte[] data = MeshLoader.ReadResource( name );
			if( data == null )
			{
				// This logs and returns null, whereas Ogre throws a file-not-found exception.
				Root.logMessage( string.Format( "Cannot locate resource {0}", name ), LogMessageLevel.LML_CRITICAL );
				return null;
			}
			Bitmap bitmap;
			try
			{
				bitmap = new Bitmap( new MemoryStream( data ) );
			}
			catch( ArgumentException )
			{
				Root.logMessage( string.Format( "Error: cannot decode image \"{0}\"", name ), LogMessageLevel.LML_CRITICAL );
				return null;
			}
			using( bitmap )
			{
				// Gamma is ignored and only level 0 of face 0 gets pixels, even when mipmaps are
				// asked for, whereas Ogre applies the gamma and fills the mipmaps.
				TexturePtr* ptr = create( name, type, bitmap.Width, bitmap.Height, 1, numMipmaps < 0 ? 0 : numMipmaps,
					PixelFormat.A8R8G8B8, (int)Engine.Renderer.Texture.Usage.Default );
				HardwarePixelBuffer* buffer = ptr->pointer->getBuffer( 0, 0 )->pointer;
				int* pixels = (int*)buffer->buffer.data;
				for( int y = 0; y < bitmap.Height; y++ )
				{
					for( int x = 0; x < bitmap.Width; x++ )
						pixels[ y * bitmap.Width + x ] = bitmap.GetPixel( x, y ).ToArgb();
				}
				return ptr;
			}
		}

		public static void remove( TexturePtr* ptr )
		{
			Texture* texture = ptr->pointer;
			textures.Remove( NativeHeap.ToNet( texture->Resource.mName ) );
			Texture.Buffers buffers = NativeHeap.FindState<Texture.Buffers>( texture );
			if( buffers != null )
			{
				foreach( IntPtr buffer in buffers.map.Values )
				{
					HardwareBuffer* b = (HardwareBuffer*)( (HardwarePixelBufferSharedPtr*)buffer )->pointer;
					b->useCount = 0;
					HardwareBuffer.Release( b );
					NativeHeap.Delete( (void*)buffer );
				}
			}
			NativeHeap.Delete( texture );
			NativeHeap.Delete( ptr );
		}

		public static void Clear()
		{
			foreach( IntPtr ptr in new List<IntPtr>( textures.Values ) )
				remove( (TexturePtr*)ptr );
		}
	}
}

namespace Engine.Renderer
{
	partial class MaterialManager
	{
		static unsafe Ogre.MaterialManager* GetUnmanagedInstance()
		{
			return Ogre.MaterialManager.getSingleton();
		}

		static unsafe uint unmanaged_GetDefaultAnisotropy( Ogre.MaterialManager* manager )
		{
			return manager->defaultAnisotropy;
		}

		static unsafe void unmanaged_SetDefaultAnisotropy( Ogre.MaterialManager* manager, uint value )
		{
			manager->defaultAnisotropy = value;
		}
	}

	partial class Technique
	{
		static unsafe sbyte* Technique_getName( Ogre.Technique* technique ) { return technique->name; }
		static unsafe Ogre.Pass* Technique_createPass( Ogre.Technique* technique ) { return technique->createPass(); }
		static unsafe void Technique_removePass( Ogre.Technique* technique, ushort index ) { technique->removePass( index ); }
		/// <summary>
		/// Always true here, whereas Ogre checks the technique against the hardware's capabilities.
		/// </summary>
		static unsafe bool Technique_isSupported( Ogre.Technique* technique ) { return true; }
		static unsafe ushort Technique_getNumPasses( Ogre.Technique* technique ) { return (ushort)Ogre.Technique.GetPasses( technique ).Count; }
		static unsafe Ogre.Pass* Technique_getPass( Ogre.Technique* technique, ushort index ) { return technique->getPass( index ); }
	}
}
