// Stands in for the native renderer (Ogre): index data, pixel buffers and pixel boxes, and the
// OgreNativeApi entry points that read index and vertex buffers. Bytes live in unmanaged blocks,
// so what is written through a lock reads back.
using System;
using System.Text.RegularExpressions;
using Engine.Renderer;

namespace Ogre
{
	internal unsafe partial struct IndexData
	{
		/// <summary>
		/// Index data and pixel buffers keep plain fields over unmanaged byte blocks. The wrapper
		/// entry points read those fields back. Index data holds its buffer through a counted
		/// shared pointer, and pixel reads copy raw bytes.
		/// </summary>
		public HardwareIndexBufferSharedPtr indexBuffer;
		public int indexStart;
		public int indexCount;
	}

	internal unsafe partial struct PixelBox
	{
		public void* data;
		public PixelFormat format;
		public int rowPitch;
		public int slicePitch;
		public int width;
		public int height;
		public int depth;
	}

	internal unsafe partial struct HardwarePixelBuffer
	{
		public HardwareBuffer buffer;
		public int width;
		public int height;
		public int depth;
		public PixelFormat format;
		public PixelBox currentLock;

		public static HardwarePixelBuffer* New( int width, int height, int depth, PixelFormat format, int usage )
		{
			HardwarePixelBuffer* b = NativeHeap.New<HardwarePixelBuffer>();
			b->width = width;
			b->height = height;
			b->depth = depth;
			b->format = format;
			// A block-compressed format counts 0 bytes per pixel here, so its buffer gets size 0,
			// whereas Ogre sizes compressed surfaces by block.
			b->buffer.Init( width * height * depth * PixelUtil.getNumElemBytes( format ), usage, false );
			return b;
		}

		/// <summary>The box of the whole locked surface; pitches are in pixels.</summary>
		public PixelBox* getCurrentLock()
		{
			currentLock.data = buffer.data;
			currentLock.format = format;
			currentLock.width = width;
			currentLock.height = height;
			currentLock.depth = depth;
			currentLock.rowPitch = width;
			currentLock.slicePitch = width * height;
			fixed( PixelBox* p = &currentLock )
				return p;
		}

		public void blitToMemory( PixelBox* destination )
		{
			int size = Math.Min( buffer.sizeInBytes, destination->width * destination->height * Math.Max( destination->depth, 1 ) *
				PixelUtil.getNumElemBytes( destination->format ) );
			// Copies raw bytes, capped at the smaller of the two sizes, whereas Ogre's
			// blitToMemory converts to the destination's format and scales to its box.
			Buffer.MemoryCopy( buffer.data, destination->data, size, size );
		}
	}

	internal unsafe partial struct HardwarePixelBufferSharedPtr
	{
		public HardwarePixelBuffer* pointer;

		public HardwarePixelBuffer* get()
		{
			return pointer;
		}

		public HardwarePixelBuffer* getPointer()
		{
			return pointer;
		}

		public bool IsNull
		{
			get { return pointer == null; }
		}
	}

	internal static class PixelUtil
	{
		/// <summary>Bytes per pixel, from the bit counts in the format's name (A8R8G8B8: 4, FLOAT16_RGB: 6); 0 for block-compressed formats.</summary>
		public static int getNumElemBytes( PixelFormat format )
		{
			string name = format.ToString();
			Match m = Regex.Match( name, @"^FLOAT(\d+)_([A-Z]+)$" );
			if( m.Success )
				return int.Parse( m.Groups[ 1 ].Value ) * m.Groups[ 2 ].Value.Length / 8;
			int bits = 0;
			foreach( Match c in Regex.Matches( name, @"[A-Z](\d+)" ) )
				bits += int.Parse( c.Groups[ 1 ].Value );
			return name.StartsWith( "DXT" ) ? 0 : bits / 8;
		}
	}

	internal unsafe partial struct HardwareOcclusionQuery
	{
	}
}

namespace Engine.Renderer
{
	internal static unsafe partial class OgreNativeApi
	{
		internal static Ogre.HardwareIndexBuffer* SharedPtrOgreHardwareIndexBuffer_Get( Ogre.HardwareIndexBufferSharedPtr* p )
		{
			return p->pointer;
		}

		internal static int OgreHardwareIndexBuffer_getType( Ogre.HardwareIndexBuffer* b )
		{
			return b->type;
		}

		internal static uint OgreHardwareIndexBuffer_getNumIndexes( Ogre.HardwareIndexBuffer* b )
		{
			return b->numIndexes;
		}

		internal static uint OgreHardwareIndexBuffer_getIndexSize( Ogre.HardwareIndexBuffer* b )
		{
			return b->indexSize;
		}

		internal static Ogre.HardwareVertexBuffer* SharedPtrOgreHardwareVertexBuffer_Get( Ogre.HardwareVertexBufferSharedPtr* p )
		{
			return p->pointer;
		}

		internal static uint OgreHardwareVertexBuffer_getNumVertices( Ogre.HardwareVertexBuffer* b )
		{
			return b->numVertices;
		}

		internal static uint OgreHardwareVertexBuffer_getVertexSize( Ogre.HardwareVertexBuffer* b )
		{
			return b->vertexSize;
		}
	}

	unsafe partial class IndexData
	{
		static Ogre.IndexData* IndexData_new1()
		{
			return Ogre.NativeHeap.New<Ogre.IndexData>();
		}

		static void IndexData_delete( Ogre.IndexData* p )
		{
			p->indexBuffer.setNull();
			Ogre.NativeHeap.Delete( p );
		}

		static bool IndexData_indexBuffer_isNullSmartPointer( Ogre.IndexData* p )
		{
			return p->indexBuffer.isNull();
		}

		static void IndexData_indexBuffer_set( Ogre.IndexData* p, Ogre.HardwareIndexBufferSharedPtr* buffer )
		{
			p->indexBuffer.bind( buffer->pointer );
		}

		static void IndexData_indexBuffer_setNullSmartPointer( Ogre.IndexData* p )
		{
			p->indexBuffer.setNull();
		}

		/// <summary>The stand-in draws nothing, so the order of the triangles is kept as it is.</summary>
		static void IndexData_optimizeVertexCacheTriangleList( Ogre.IndexData* p )
		{
		}

		/// <summary>A copy sharing the buffer, or with its own copy of the bytes when copyData is set.</summary>
		static Ogre.IndexData* IndexData_clone_1( Ogre.IndexData* p, bool copyData )
		{
			Ogre.IndexData* c = IndexData_new1();
			c->indexStart = p->indexStart;
			c->indexCount = p->indexCount;
			Ogre.HardwareIndexBuffer* source = p->indexBuffer.pointer;
			if( copyData && source != null )
			{
				Ogre.HardwareIndexBuffer* copy = Ogre.HardwareIndexBuffer.New( source->type, (int)source->numIndexes,
					source->buffer.usage, source->buffer.shadowBuffer );
				Buffer.MemoryCopy( source->buffer.data, copy->buffer.data, source->buffer.sizeInBytes, source->buffer.sizeInBytes );
				source = copy;
			}
			c->indexBuffer.bind( source );
			return c;
		}
	}
}
