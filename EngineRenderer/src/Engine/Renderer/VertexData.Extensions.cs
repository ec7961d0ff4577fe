using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	/// <summary>
	/// Members of the vertex classes that callers use and the classes lack.
	/// </summary>
	public static class VertexDataExtensions
	{
		/// <summary>
		/// The buffer bound at the index, or null; its wrapper is made once and kept.
		/// </summary>
		public static unsafe HardwareVertexBuffer GetBuffer( this VertexBufferBinding binding, ushort index )
		{
			VertexBufferBinding.BufferItem item;
			if( !binding.buffers.TryGetValue( index, out item ) )
			{
				Ogre.HardwareVertexBufferSharedPtr* pointer = binding.realObject->getBuffer( index );
				if( pointer == null )
					return null;
				item.buffer = new HardwareVertexBuffer( pointer );
				item.shouldDispose = true;
				binding.buffers.Add( index, item );
			}
			return item.buffer;
		}

		public static unsafe void AddElement( this VertexDeclaration declaration, ushort source, int offset,
			VertexElementType type, VertexElementSemantic semantic, ushort index )
		{
			declaration.realObject->addElement( source, (uint)offset, (Ogre.VertexElementType)type,
				(Ogre.VertexElementSemantic)semantic, index );
			declaration.elements = null;
		}

		/// <summary>
		/// The size of one vertex in the stream of that source.
		/// </summary>
		public static unsafe int GetVertexSizeInBytes( this VertexDeclaration declaration, ushort source )
		{
			return declaration.realObject->getVertexSize( source );
		}
	}

	public partial class VertexData
	{
		/// <summary>
		/// Vertex data with a copy of the declaration (one stream, source 0) and one buffer holding
		/// the vertices' bytes.
		/// </summary>
		public static unsafe VertexData CreateFromList( VertexDeclaration declaration, List<byte[]> vertices )
		{
			VertexData data = new VertexData();
			foreach( VertexElement element in declaration.Elements )
				data.VertexDeclaration.AddElement( 0, element.Offset, element.Type, element.Semantic, element.Index );
			int size = declaration.GetVertexSizeInBytes( 0 );
			Ogre.HardwareVertexBuffer* buffer = Ogre.HardwareVertexBuffer.New( size, vertices.Count,
				(int)HardwareBuffer.Usage.StaticWriteOnly, false );
			for( int n = 0; n < vertices.Count; n++ )
				Marshal.Copy( vertices[ n ], 0, (IntPtr)( buffer->buffer.data + n * size ), size );
			data.realObject->vertexBufferBinding->setBinding( 0, buffer );
			data.VertexCount = vertices.Count;
			return data;
		}
	}
}
