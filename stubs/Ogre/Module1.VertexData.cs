// Stands in for the native renderer (Ogre): the Module1 natives of vertex data
// (construction, cloning and destruction), vertex buffer handles and listener destructors.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	internal static void* @new( int size )
	{
		return Ogre.NativeHeap.Alloc( Math.Max( size, sizeof( Ogre.VertexData ) ) );
	}

	internal static void delete( void* p )
	{
		Ogre.NativeHeap.Delete( p );
	}

	/// <summary>Constructs vertex data in place: an empty declaration and binding.</summary>
	internal static Ogre.VertexData* ConstructVertexData( Ogre.VertexData* p )
	{
		p->vertexDeclaration = Ogre.NativeHeap.New<Ogre.VertexDeclaration>();
		p->vertexBufferBinding = Ogre.NativeHeap.New<Ogre.VertexBufferBinding>();
		p->vertexStart = 0;
		p->vertexCount = 0;
		return p;
	}

	/// <summary>A copy with the same elements; buffers are shared, or copied byte for byte when copyData is set.</summary>
	internal static Ogre.VertexData* CloneVertexData( Ogre.VertexData* p, bool copyData )
	{
		Ogre.VertexData* c = ConstructVertexData( (Ogre.VertexData*)@new( sizeof( Ogre.VertexData ) ) );
		c->vertexStart = p->vertexStart;
		c->vertexCount = p->vertexCount;
		for( ushort n = 0; n < p->vertexDeclaration->getElementCount(); n++ )
		{
			Ogre.VertexElement* e = p->vertexDeclaration->getElement( n );
			c->vertexDeclaration->addElement( e->source, e->offset, e->type, e->semantic, e->index );
		}
		foreach( ushort index in p->vertexBufferBinding->getIndexes() )
		{
			Ogre.HardwareVertexBuffer* source = p->vertexBufferBinding->getBuffer( index )->pointer;
			if( copyData )
			{
				Ogre.HardwareVertexBuffer* copy = Ogre.HardwareVertexBuffer.New( (int)source->vertexSize, (int)source->numVertices,
					source->buffer.usage, source->buffer.shadowBuffer );
				Buffer.MemoryCopy( source->buffer.data, copy->buffer.data, source->buffer.sizeInBytes, source->buffer.sizeInBytes );
				source = copy;
			}
			c->vertexBufferBinding->setBinding( index, source );
		}
		return c;
	}

	/// <summary>Renumbers the bound sources 0, 1, 2... and the elements with them.</summary>
	internal static void CloseGapsInBindings( Ogre.VertexData* p )
	{
		ushort next = 0;
		foreach( ushort index in p->vertexBufferBinding->getIndexes() )
		{
			if( index != next )
			{
				p->vertexBufferBinding->setBinding( next, p->vertexBufferBinding->getBuffer( index )->pointer );
				p->vertexBufferBinding->unsetBinding( index );
				for( ushort n = 0; n < p->vertexDeclaration->getElementCount(); n++ )
				{
					if( p->vertexDeclaration->getElement( n )->source == index )
						p->vertexDeclaration->getElement( n )->source = next;
				}
			}
			next++;
		}
	}

	/// <summary>Unbinds the buffers that no element reads, then closes the gaps.</summary>
	internal static void RemoveUnusedBuffers( Ogre.VertexData* p )
	{
		HashSet<ushort> used = new HashSet<ushort>();
		for( ushort n = 0; n < p->vertexDeclaration->getElementCount(); n++ )
			used.Add( p->vertexDeclaration->getElement( n )->source );
		foreach( ushort index in p->vertexBufferBinding->getIndexes() )
		{
			if( !used.Contains( index ) )
				p->vertexBufferBinding->unsetBinding( index );
		}
		CloseGapsInBindings( p );
	}

	/// <summary>The destructor; bit 1 of flags also frees the block.</summary>
	internal static void* DestroyVertexData( Ogre.VertexData* p, uint flags )
	{
		p->vertexDeclaration->destroy();
		p->vertexBufferBinding->destroy();
		if( ( flags & 1 ) != 0 )
			delete( p );
		return p;
	}

	internal static Ogre.HardwareVertexBuffer* GetVertexBufferPointer( NativeBufferHandle* handle )
	{
		return handle->pointer;
	}

	internal static uint GetVertexBufferNumVertices( Ogre.HardwareVertexBuffer* buffer )
	{
		return buffer->numVertices;
	}

	internal static uint GetVertexBufferVertexSize( Ogre.HardwareVertexBuffer* buffer )
	{
		return buffer->vertexSize;
	}

	/// <summary>The stand-in keeps no derived scene data, so there is nothing to prepare.</summary>
	internal static void PrepareSceneGraphUpdate()
	{
	}

	internal static void OgreLoglistenerDestructor( Ogre.LogListener* p )
	{
		if( Ogre.Root.current != null && (Ogre.LogListener*)Ogre.Root.current->logListener == p )
			Ogre.Root.current->logListener = null;
	}

	internal static void OgreShadowlistenerDestructor( Ogre.ShadowListener* p )
	{
	}

	internal static void OgreRenderSystemlistenerDestructor( Ogre.RenderSystem.Listener* p )
	{
		if( Ogre.Root.current != null )
			Ogre.Root.current->renderSystem->listener = null;
	}
}
