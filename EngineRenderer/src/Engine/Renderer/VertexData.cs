/*
 * Wraps native vertex data and its buffer binding as disposable managed objects. VertexData either
 * adopts a native pointer, with a flag saying whether it owns it, or allocates and constructs its
 * own. The first read of its binding or declaration creates a wrapper for it, which is then
 * cached. GetSomeGeometry reads position or normal vectors by locking the vertex buffer that holds
 * each element and striding through it. Disposal runs child-first: the VertexData releases its
 * binding wrapper, which disposes only the buffers it owns, before the native vertex data is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a group of vertex buffers to be bound to a mesh with a VertexData 
	///  object. 
	/// </summary>
	public class VertexBufferBinding : IDisposable
	{
		internal unsafe Ogre.VertexBufferBinding* realObject;
		/// <summary>
		/// Buffers held by this wrapper, keyed by binding index; each entry records whether
		/// releasing this wrapper must dispose the buffer.
		/// </summary>
		internal readonly Dictionary<ushort, BufferItem> buffers = new Dictionary<ushort, BufferItem>();

		internal unsafe VertexBufferBinding( Ogre.VertexBufferBinding* realObject )
		{
			this.realObject = realObject;
		}

		/////////////////////////////////////////

		void Release()
		{
			Release_Impl();
		}

		unsafe void Release_Impl()
		{
			try
			{
				{
					if( realObject != null )
					{
						// Shutdown is only logged here: owned buffers are still disposed, and the
						// native binding pointer is dropped but never deleted by this wrapper.
						if( Module1.rendererShutdowned )
						{
							string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
							Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
						}

						//release not shared object
						foreach( var item in buffers.Values )
						{
							// Only buffers flagged shouldDispose are owned here; shared ones are
							// left to their other holders.
							if( item.shouldDispose )
								item.buffer.Dispose();
						}
						buffers.Clear();

						realObject = null;
					}
				}
			}
			catch( AccessViolationException )
			{
			}
		}

		internal struct BufferItem
		{
			public HardwareVertexBuffer buffer;
			/// <summary>
			/// True when this binding owns the buffer and must dispose it on release; false for a
			/// buffer shared with other holders.
			/// </summary>
			public bool shouldDispose;
		}

		/////////////////////////////////////////
		// .NET IDisposable implementation
		// see http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=VS.100).aspx

		protected virtual void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Get rid of managed resources
				Release();
			}
			else
			{
				// Get rid of unmanaged resources
				Release();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}

	public partial class VertexData : IDisposable
	{
		internal unsafe Ogre.VertexData* realObject;
		/// <summary>
		/// Whether Release destroys the native object; false for borrowed pointers, true for
		/// objects created or cloned here.
		/// </summary>
		internal bool shouldDelete;

		internal unsafe VertexData( Ogre.VertexData* realObject, bool shouldDelete )
		{
			this.realObject = realObject;
			this.shouldDelete = shouldDelete;
		}

		public unsafe VertexData()
		{
			// Allocates a native block of 12 * 4 bytes and constructs the vertex data in place. If
			// construction throws, the raw block is freed before rethrowing so it does not leak. A
			// null allocation leaves realObject null.
			Ogre.VertexData* ogreVertexData = (Ogre.VertexData*)Module1.@new( 12 * 4 );
			Ogre.VertexData* result;
			try
			{
				if( ogreVertexData != null )
					result = Module1.ConstructVertexData( ogreVertexData );
				else
					result = null;
			}
			catch
			{
				Module1.delete( ogreVertexData );
				throw;
			}
			realObject = result;
			shouldDelete = true;
		}

		/// <summary>
		/// The vertex buffers in this data.
		/// </summary>
		public unsafe VertexBufferBinding VertexBufferBinding
		{
			get
			{
				// Created on first read and cached; RemoveUnusedBuffers and Release dispose and
				// clear this cache.
				if( vertexBufferBinding == null )
					vertexBufferBinding = new VertexBufferBinding( realObject->vertexBufferBinding );
				return vertexBufferBinding;
			}
		}
		internal VertexBufferBinding vertexBufferBinding;

		/// <summary>
		/// Index to start reading vertex data from. 
		/// </summary>
		/// <remarks>
		/// Starting index of the vertex data to be included according to the elements in vertexDeclaration;
		/// </remarks>
		public unsafe int VertexStart
		{
			// VertexStart and VertexCount are read and written directly in the native object's
			// fields.
			get { return realObject->vertexStart; }
			set { realObject->vertexStart = value; }
		}

		/// <summary>
		/// The number of vertices used in this vertex data.
		/// </summary>
		public unsafe int VertexCount
		{
			get { return realObject->vertexCount; }
			set { realObject->vertexCount = value; }
		}

		/// <summary>
		/// The vertex declaration, which describes the contents of the vertex buffers.
		/// </summary>
		public unsafe VertexDeclaration VertexDeclaration
		{
			get
			{
				// The declaration pointer is read from the first field of the native vertex data;
				// the wrapper is built once and reused.
				if( vertexDeclaration == null )
					vertexDeclaration = new VertexDeclaration( *(Ogre.VertexDeclaration**)realObject );
				return vertexDeclaration;
			}
		}
		internal VertexDeclaration vertexDeclaration;

		/// <summary>
		/// The parameterless Clone passes copyData as true; either way the new wrapper is marked
		/// shouldDelete and destroys its native copy on release.
		/// </summary>
		public unsafe VertexData Clone()
		{
			return new VertexData( Module1.CloneVertexData( realObject, true ), true );
		}
		public unsafe VertexData Clone( bool copyData )
		{
			return new VertexData( Module1.CloneVertexData( realObject, copyData ), true );
		}

		public unsafe void GetSomeGeometry( ref List<Vec3> positions )
		{
			// A list the caller passes in is reused: it is cleared and its capacity is raised to
			// at least VertexCount. For example, 100 vertices on a list of capacity 16 grows it to
			// 100, so appends up to that count do not reallocate.
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;
			GetSomeGeometryInternal( positions, null );
		}

		public unsafe void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals )
		{
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;

			// Normals get the same treatment as positions, so each list ends up with one entry per
			// vertex read from its buffer.
			if( normals == null )
				normals = new List<Vec3>( VertexCount );
			normals.Clear();
			if( normals.Capacity < VertexCount )
				normals.Capacity = VertexCount;

			GetSomeGeometryInternal( positions, normals );
		}

		public unsafe void CloseGapsInBindings()
		{
			Module1.CloseGapsInBindings( realObject );
		}

		public unsafe void RemoveUnusedBuffers()
		{
			// The native call may change the binding, so the cached wrapper is disposed and
			// cleared; the next VertexBufferBinding read wraps the native binding afresh.
			Module1.RemoveUnusedBuffers( realObject );

			if( vertexBufferBinding != null )
			{
				vertexBufferBinding.Dispose();
				vertexBufferBinding = null;
			}
		}

		/// <summary>
		/// Fills preallocated arrays starting at startIndex instead of appending. With startIndex
		/// 10 and a buffer of 4 vertices, entries 10 to 13 are written, so the arrays need room for
		/// startIndex plus the buffer's vertex count.
		/// </summary>
		internal unsafe void GetSomeGeometryInternal( Vec3[] positions, Vec3[] normals, int startIndex )
		{
			bool skip = VertexStart != 0;
			// Reading starts at the buffer's first vertex, so a non-zero VertexStart is only
			// flagged by the assert, not honored.
			Trace.Assert( !skip, "VertexStart == 0" );

			if( positions != null )
			{
				if( vertexDeclaration == null )
					vertexDeclaration = new VertexDeclaration( *(Ogre.VertexDeclaration**)realObject );

				// Index 0 selects the first position element; a missing one throws before any
				// buffer is locked.
				int index = vertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position, 0 );
				if( index == -1 )
					throw new Exception( string.Format( "Element with semantic {0} not exists.", VertexElementSemantic.Position ) );

				var element = VertexDeclaration.Elements[ index ];

				var buffer = VertexBufferBinding.GetBuffer( element.source );

				buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					var bufferLockPtr = buffer.unmanagedLockPointer;
					// The read pointer starts at the element's byte offset within a vertex and
					// advances by the whole vertex size each step: offset 12 with a vertex size of
					// 32 reads at bytes 12, 44, 76 and so on.
					byte* positionPtrParsing = (byte*)bufferLockPtr.ToPointer() + element.offset;

					// The loop count comes from the locked buffer, not from VertexCount, so every
					// vertex in that buffer is read.
					int vertexCount = (int)Module1.GetVertexBufferNumVertices( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );
					int vertexSize = (int)Module1.GetVertexBufferVertexSize( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );

					int index2 = startIndex;
					for( int n = 0; n < vertexCount; n++ )
					{
						positions[ index2 ] = *(Vec3*)positionPtrParsing;
						index2++;

						positionPtrParsing += vertexSize;
					}
				}
				// Lock and Unlock bracket all reads through the locked pointer; the pointer must
				// not be used after Unlock.
				buffer.Unlock();
			}

			// Normals follow the same path with their own element and buffer, which may be a
			// different source than the positions.
			if( normals != null )
			{
				if( vertexDeclaration == null )
					vertexDeclaration = new VertexDeclaration( *(Ogre.VertexDeclaration**)realObject );

				int index = vertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal, 0 );
				if( index == -1 )
					throw new Exception( string.Format( "Element with semantic {0} not exists.", VertexElementSemantic.Normal ) );

				var element = VertexDeclaration.Elements[ index ];

				var buffer = VertexBufferBinding.GetBuffer( element.source );

				buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					var bufferLockPtr = buffer.unmanagedLockPointer;
					byte* normalPtrParsing = (byte*)bufferLockPtr.ToPointer() + element.offset;

					int vertexCount = (int)Module1.GetVertexBufferNumVertices( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );
					int vertexSize = (int)Module1.GetVertexBufferVertexSize( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );

					int index2 = startIndex;
					for( int n = 0; n < vertexCount; n++ )
					{
						normals[ index2 ] = *(Vec3*)normalPtrParsing;
						index2++;

						normalPtrParsing += vertexSize;
					}
				}
				buffer.Unlock();
			}
		}

		/// <summary>
		/// Reads the same way as the array overload but appends to the lists, so results follow any
		/// entries the lists already hold; the public GetSomeGeometry overloads clear them first.
		/// </summary>
		internal unsafe void GetSomeGeometryInternal( List<Vec3> positions, List<Vec3> normals )
		{
			bool skip = VertexStart != 0;
			Trace.Assert( !skip, "VertexStart == 0" );

			if( positions != null )
			{
				if( vertexDeclaration == null )
					vertexDeclaration = new VertexDeclaration( *(Ogre.VertexDeclaration**)realObject );

				int index = vertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position, 0 );
				if( index == -1 )
					throw new Exception( string.Format( "Element with semantic {0} not exists.", VertexElementSemantic.Position ) );

				var element = VertexDeclaration.Elements[ index ];

				var buffer = VertexBufferBinding.GetBuffer( element.source );

				buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					var bufferLockPtr = buffer.unmanagedLockPointer;
					byte* positionPtrParsing = (byte*)bufferLockPtr.ToPointer() + element.offset;

					int vertexCount = (int)Module1.GetVertexBufferNumVertices( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );
					int vertexSize = (int)Module1.GetVertexBufferVertexSize( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );

					for( int n = 0; n < vertexCount; n++ )
					{
						positions.Add( *(Vec3*)positionPtrParsing );

						positionPtrParsing += vertexSize;
					}
				}
				buffer.Unlock();
			}

			if( normals != null )
			{
				if( vertexDeclaration == null )
					vertexDeclaration = new VertexDeclaration( *(Ogre.VertexDeclaration**)realObject );

				int index = vertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal, 0 );
				if( index == -1 )
					throw new Exception( string.Format( "Element with semantic {0} not exists.", VertexElementSemantic.Normal ) );

				var element = VertexDeclaration.Elements[ index ];

				var buffer = VertexBufferBinding.GetBuffer( element.source );

				buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					var bufferLockPtr = buffer.unmanagedLockPointer;
					byte* normalPtrParsing = (byte*)bufferLockPtr.ToPointer() + element.offset;

					int vertexCount = (int)Module1.GetVertexBufferNumVertices( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );
					int vertexSize = (int)Module1.GetVertexBufferVertexSize( Module1.GetVertexBufferPointer( (NativeBufferHandle*)buffer.pRealObjectPtr ) );

					for( int n = 0; n < vertexCount; n++ )
					{
						normals.Add( *(Vec3*)normalPtrParsing );

						normalPtrParsing += vertexSize;
					}
				}
				buffer.Unlock();
			}
		}

		/////////////////////////////////////////
		// .NET IDisposable implementation
		// see http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=VS.100).aspx

		protected virtual void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Get rid of managed resources
				Release();
			}
			else
			{
				// Get rid of unmanaged resources
				Release();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		void Release()
		{
			Release_Impl();
		}

		unsafe void Release_Impl()
		{
			try
			{
				if( realObject != null )
				{
					// Shutdown is logged but does not stop the release below.
					if( Module1.rendererShutdowned )
					{
						string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
						Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
					}

					// The binding wrapper is disposed before the native vertex data is destroyed,
					// so its owned buffers are released while the native object still exists.
					if( vertexBufferBinding != null )
					{
						vertexBufferBinding.Dispose();
						vertexBufferBinding = null;
					}

					// Borrowed native objects are left alive; realObject is cleared either way, so
					// a second Dispose does nothing.
					if( shouldDelete )
					{
						if( realObject != null )
							Module1.DestroyVertexData( realObject, 1 );
					}
					realObject = null;
				}

			}
			catch( AccessViolationException )
			{
			}
		}
	}
}
