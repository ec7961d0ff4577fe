using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

using Ogre;

namespace Engine.Renderer
{
    public partial class IndexData : IDisposable
    {
		/// <summary>
		/// Native object this wrapper points at; its fields are read and written directly below.
		/// </summary>
		unsafe internal Ogre.IndexData* realObject;
		/// <summary>
		/// When false, another owner frees the native object and disposal only drops the pointer.
		/// </summary>
		internal bool shouldDelete;

		internal HardwareIndexBuffer indexBuffer;
		/// <summary>
		/// True only when this wrapper created or adopted indexBuffer and must dispose it.
		/// </summary>
		internal bool shouldDisposeIndexBuffer;

		/// <summary>
		/// Wraps an existing native object; pass shouldDelete false when it belongs to someone
		/// else.
		/// </summary>
		unsafe internal IndexData( Ogre.IndexData* realObject, bool shouldDelete )
		{
			this.realObject = realObject;
			this.shouldDelete = shouldDelete;
		}
		
        unsafe public IndexData()
        {
			realObject = IndexData_new1();
			shouldDelete = true;
        }

		/// <summary>
		/// The finalizer and Dispose() both run the same release, so the native object is freed
		/// even without an explicit Dispose.
		/// </summary>
		~IndexData()
		{
			Dispose( false );
		}

		unsafe void DisposeInternal()
		{
			if( realObject != null )
			{
				// Freeing renderer objects after shutdown is reported as fatal.
				if( Module1.rendererShutdowned )
				{
					string method = MethodBase.GetCurrentMethod().Name;
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", method );
				}

				// Dispose the owned buffer wrapper before the native index data it was taken from
				// is deleted.
				if( indexBuffer != null && shouldDisposeIndexBuffer )
				{
					indexBuffer.Dispose();
					indexBuffer = null;
				}

				if( shouldDelete )
				{
					IndexData_delete( realObject );
				}

				// Cleared so a second Dispose does nothing.
				realObject = null;
			}
		}

		public unsafe HardwareIndexBuffer IndexBuffer
		{
			get
			{
				// The wrapper is created lazily once and cached; a null native buffer gives null.
				if( indexBuffer == null && IndexData_indexBuffer_isNullSmartPointer( realObject ) == false )
				{
					indexBuffer = new HardwareIndexBuffer( (HardwareIndexBufferSharedPtr*)realObject );
					shouldDisposeIndexBuffer = true;
				}
				return indexBuffer;
			}
		}

        public unsafe void SetIndexBuffer(HardwareIndexBuffer buffer, bool shouldDispose)
		{
			// Release the previously owned buffer first so replacing it does not leak the old
			// wrapper.
			if( indexBuffer != null && shouldDisposeIndexBuffer )
			{
				indexBuffer.Dispose();
				indexBuffer = null;
			}

			indexBuffer = buffer;
			shouldDisposeIndexBuffer = shouldDispose;
			if( buffer != null )
			{
				IndexData_indexBuffer_set( realObject, buffer.pRealObjectPtr );
			}
			else
				IndexData_indexBuffer_setNullSmartPointer( realObject );
		}

		public unsafe int IndexStart
		{
			get
			{
				return realObject->indexStart;
			}
			set
			{
				realObject->indexStart = value;
			}
		}

		public unsafe int IndexCount
		{
			get
			{
				return realObject->indexCount;
			}
			set
			{
				realObject->indexCount = value;
			}
		}

		/// <summary>
		/// Optimises the data in the index buffer to be more cache-friendly at the
		/// expense of being more expensive to generate.
		/// </summary>
		/// <remarks>
		/// If you use this method, you must call it AFTER you have finished adding data
		/// to the index buffer, since the buffer will be best optimised for the data you
		/// added at the time. If you continue to add data to the buffer, the locally
		/// optimised order will degrade again.
		/// <p/>
		/// The standard triangle optimiser will produce a buffer with maximised
		/// localisation of vertex indices. It runs pretty fast, but will not resort
		/// the buffer for cache efficiency - i.e. it only works on triangle level,
		/// not primitive level like the strip optimiser. This is a good all-round
		/// optimisation if you're using a mix of strips and fans or have otherwise
		/// been optimising locally in a way which would make a global sort 
		/// (like the strip optimiser) produce corrupt output.
		/// </remarks>
		public unsafe void OptimizeVertexCacheTriangleList()
		{
			IndexData_optimizeVertexCacheTriangleList( realObject );
		}

		/// <summary>
		/// Create a new identical index data which can be modified independently.
		/// </summary>
		/// <remarks>
		/// The caller is expected to delete the returned pointer when finished with it.
		/// </remarks>
		public unsafe IndexData Clone()
		{
			// The result owns its native copy, so disposing it frees that copy.
			return new IndexData( IndexData_clone_1( realObject, true ), true );
		}

		/// <summary>
		/// Create a new identical index data which can be modified independently.
		/// </summary>
		/// <remarks>
		/// The caller is expected to delete the returned pointer when finished with it.
		/// </remarks>
		public unsafe IndexData Clone( bool copyData )
		{
			return new IndexData( IndexData_clone_1( realObject, copyData ), true );
		}

		/// <summary>
		/// Gets all indices.
		/// </summary>
		public unsafe int[] GetIndices()
		{
			// The array is sized to IndexCount, so an empty buffer gives an empty array.
			var indices = new int[ realObject->indexCount ];
			GetIndicesInternal( indices, 0, 0 );
			return indices;
		}

		public unsafe void GetIndices( ref List<int> indices )
		{
			if( indices == null )
			{
				indices = new List<int>( realObject->indexCount );
			}

			// Any existing contents are discarded; capacity is only grown, never shrunk.
			indices.Clear();

			var indexCount = realObject->indexCount;
			if( indices.Capacity < indexCount )
				indices.Capacity = realObject->indexCount;

			GetIndicesInternal( indices, 0 );
		}

		public unsafe static IndexData CreateFromList( List<int> indices, bool optimizeVertexCache )
		{
			IndexData data = new IndexData();
			data.realObject->indexStart = 0;
			data.realObject->indexCount = indices.Count;

			// 16-bit indices, 2 bytes each, only when every value fits in 16 bits.
			var type = indices.TrueForAll( i => i <= ushort.MaxValue ) ? HardwareIndexBuffer.IndexType._16Bit : HardwareIndexBuffer.IndexType._32Bit;

			HardwareIndexBuffer hardwareBuffer = HardwareBufferManager.Instance.CreateIndexBuffer( type, indices.Count,
			   HardwareBuffer.Usage.StaticWriteOnly, false );
			// Ownership passes to data, so disposing data also disposes this buffer.
			data.SetIndexBuffer( hardwareBuffer, true );
			hardwareBuffer.Lock( HardwareBuffer.LockOptions.Normal );

			if( type == HardwareIndexBuffer.IndexType._32Bit )
			{
				var lockPointer = hardwareBuffer.unmanagedLockPointer;
				var destination = (int*)lockPointer.ToPointer();
				foreach( int i in indices )
				{
					*destination++ = i;
				}
			}
			else
			{
				var lockPointer = hardwareBuffer.unmanagedLockPointer;
				var destination = (UInt16*)lockPointer.ToPointer();
				foreach( int i in indices )
				{
					*destination++ = (UInt16)i;
				}
			}

			hardwareBuffer.Unlock();

			// Optimisation runs only after Unlock, once all indices are written.
			if( optimizeVertexCache )
				data.OptimizeVertexCacheTriangleList();

			return data;
		}

		public unsafe static IndexData CreateFromArray( int[] indices, int startIndex, int length, bool optimizeVertexCache )
		{
			if( startIndex + length > indices.Length )
				Log.Fatal( "IndexData.CreateFromArray: startIndex + length > indices.Length." );

			IndexData data = new IndexData();
			data.realObject->indexStart = 0;
			data.realObject->indexCount = length;

			var type = Array.FindIndex( indices, startIndex, length, i => i > ushort.MaxValue ) == -1 ?
				HardwareIndexBuffer.IndexType._16Bit : HardwareIndexBuffer.IndexType._32Bit;

			HardwareIndexBuffer hardwareBuffer = HardwareBufferManager.Instance.CreateIndexBuffer( type, length,
			   HardwareBuffer.Usage.StaticWriteOnly, false );
			data.SetIndexBuffer( hardwareBuffer, true );
			hardwareBuffer.Lock( HardwareBuffer.LockOptions.Normal );

			if( type == HardwareIndexBuffer.IndexType._32Bit )
			{
				var lockPointer = hardwareBuffer.unmanagedLockPointer;
				var destination = (int*)lockPointer.ToPointer();

				for( int n = startIndex, end = startIndex + length; n < end; n++ )
				{
					*destination++ = indices[ n ];
				}
			}
			else
			{
				var lockPointer = hardwareBuffer.unmanagedLockPointer;
				var destination = (UInt16*)lockPointer.ToPointer();
				for( int n = startIndex, end = startIndex + length; n < end; n++ )
				{
					*destination++ = (UInt16)indices[ n ];
				}
			}

			hardwareBuffer.Unlock();

			if( optimizeVertexCache )
				data.OptimizeVertexCacheTriangleList();

			return data;
		}

		/// <summary>
		/// Values are written from indices[startIndex] onward, each raised by addIndexValue: a
		/// 16-bit index 5 with addIndexValue 100 is stored as 105.
		/// </summary>
		unsafe internal void GetIndicesInternal( int[] indices, int startIndex, int addIndexValue )
		{
			// Reading always begins at the start of the buffer, so a nonzero IndexStart would give
			// the wrong range.
			System.Diagnostics.Trace.Assert( realObject->indexStart == 0, "IndexStart == 0" );

			var buf = IndexBuffer;
			if( buf == null )
				return;

			var lockPointer = buf.Lock( HardwareBuffer.LockOptions.ReadOnly );
			var source = (sbyte*)lockPointer.ToPointer();

			var rawIndexCount = realObject->indexCount;
			int outCount = startIndex;
			
			if( buf.Type == HardwareIndexBuffer.IndexType._32Bit )
			{
				// The count is read as unsigned and counted down; each step moves 4 bytes for
				// 32-bit and 2 bytes for 16-bit.
				for( uint i = (uint)rawIndexCount; i > 0; --i )
				{
					indices[ outCount++ ] = *(int*)source + addIndexValue;
					source += 4;
				}
			}
			else
			{
				for( uint i = (uint)rawIndexCount;  i > 0; --i )
				{
					indices[ outCount++ ] = *(UInt16*)source + addIndexValue;
					source += 2;
				}
			}

			buf.Unlock();
		}

		/// <summary>
		/// Appends to the list rather than overwriting; callers clear it first.
		/// </summary>
		unsafe internal void GetIndicesInternal( List<int> indices, int addIndexValue )
		{
			System.Diagnostics.Trace.Assert( realObject->indexStart == 0, "IndexStart == 0" );

			var buf = IndexBuffer;
			if( buf == null )
				return;

			var lockPointer = buf.Lock( HardwareBuffer.LockOptions.ReadOnly );
			var source = (sbyte*)lockPointer.ToPointer();

			var rawIndexCount = realObject->indexCount;

			if( buf.Type == HardwareIndexBuffer.IndexType._32Bit )
			{
				for( uint i = (uint)rawIndexCount; i > 0; --i )
				{
					indices.Add( *(int*)source + addIndexValue );
					source += 4;
				}
			}
			else
			{
				for( uint i = (uint)rawIndexCount; i > 0; --i )
				{
					indices.Add( *(UInt16*)source + addIndexValue );
					source += 2;
				}
			}

			buf.Unlock();
		}

        unsafe public void Dispose()
        {
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			DisposeInternal();
		}
    }
}
