using System;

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
	}
}
