/*
 * Creates native hardware buffers and vertex declarations and wraps them. Index and vertex buffers
 * are bound into a shared pointer allocated here, and the wrapper is marked as owner so that its
 * dispose deletes that pointer. Declarations are freed only through DestroyVertexDeclaration. The
 * extension methods end a buffer lock and copy raw bytes into a pixel box.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	public partial class HardwareBufferManager
	{
		public unsafe HardwareIndexBuffer CreateIndexBuffer( HardwareIndexBuffer.IndexType type, int indexCount,
			HardwareBuffer.Usage usage, bool useShadowBuffer )
		{
			Ogre.HardwareIndexBufferSharedPtr* pointer = Ogre.NativeHeap.New<Ogre.HardwareIndexBufferSharedPtr>();
			pointer->bind( Ogre.HardwareIndexBuffer.New( (int)type, indexCount, (int)usage, useShadowBuffer ) );
			HardwareIndexBuffer buffer = new HardwareIndexBuffer( pointer );
			// ownsPointer makes DisposeHelper null and delete the shared pointer. Wrappers over
			// pointers held elsewhere leave it false.
			buffer.ownsPointer = true;
			return buffer;
		}

		public unsafe HardwareVertexBuffer CreateVertexBuffer( int vertexSize, int vertexCount, HardwareBuffer.Usage usage,
			bool useShadowBuffer )
		{
			Ogre.HardwareVertexBufferSharedPtr* pointer = Ogre.NativeHeap.New<Ogre.HardwareVertexBufferSharedPtr>();
			pointer->bind( Ogre.HardwareVertexBuffer.New( vertexSize, vertexCount, (int)usage, useShadowBuffer ) );
			HardwareVertexBuffer buffer = new HardwareVertexBuffer( pointer );
			buffer.ownsPointer = true;
			return buffer;
		}

		public unsafe VertexDeclaration CreateVertexDeclaration()
		{
			return new VertexDeclaration( Ogre.NativeHeap.New<Ogre.VertexDeclaration>() );
		}

		public unsafe void DestroyVertexDeclaration( VertexDeclaration declaration )
		{
			Ogre.NativeHeap.Delete( declaration.realObject );
			// Nulling realObject leaves the wrapper without a dangling pointer.
			declaration.realObject = null;
		}
	}

	public static class HardwareBufferExtensions
	{
		/// <summary>Ends the lock that Lock began; the lock pointer is no longer valid after it.</summary>
		public static unsafe void Unlock( this HardwareBuffer buffer )
		{
			buffer.realObject->unlock();
			buffer.unmanagedLockPointer = IntPtr.Zero;
		}

		/// <summary>Copies length bytes from source to the locked data at byteOffset.</summary>
		public static unsafe void WriteDataUnmanaged( this PixelBox pixelBox, int byteOffset, IntPtr source, int length )
		{
			// byteOffset plus length must stay within the locked data. The destination size given
			// to MemoryCopy is length itself.
			Buffer.MemoryCopy( (void*)source, (byte*)pixelBox.realObject->data + byteOffset, length, length );
		}
	}
}
