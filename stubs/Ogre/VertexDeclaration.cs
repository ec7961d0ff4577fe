// Stands in for the native renderer (Ogre): the OgreNativeApi entry points over vertex elements
// and vertex declarations.
namespace Engine.Renderer
{
	internal static unsafe partial class OgreNativeApi
	{
		internal static uint OgreVertexElement_getTypeSize( Ogre.VertexElementType type )
		{
			return (uint)Ogre.VertexElement.getTypeSize( type );
		}

		internal static ushort OgreVertexElement_getTypeCount( Ogre.VertexElementType type )
		{
			return Ogre.VertexElement.getTypeCount( type );
		}

		internal static int OgreVertexElement_multiplyTypeCount( Ogre.VertexElementType baseType, ushort count )
		{
			// Derives the type by adding count - 1 to the base type's enum value and checks
			// neither the base type nor the count, whereas Ogre's multiplyTypeCount switches on
			// the base type and throws for one it does not handle.
			return (int)baseType + count - 1;
		}

		internal static int OgreVertexElement_getBaseType( Ogre.VertexElementType type )
		{
			return (int)Ogre.VertexElement.getBaseType( type );
		}

		/// <summary>The packed colour order of the stand-in's device: ARGB.</summary>
		internal static int OgreVertexElement_getBestColorVertexElementType()
		{
			return (int)Ogre.VertexElementType.VET_COLOUR_ARGB;
		}

		internal static uint OgreVertexDeclaration_getElementCount( Ogre.VertexDeclaration* d ) { return d->getElementCount(); }
		internal static Ogre.VertexElement* OgreVertexDeclaration_getElement( Ogre.VertexDeclaration* d, ushort i ) { return d->getElement( i ); }
		internal static void OgreVertexDeclaration_sort( Ogre.VertexDeclaration* d ) { d->sort(); }
		internal static ushort OgreVertexDeclaration_getMaxSource( Ogre.VertexDeclaration* d ) { return d->getMaxSource(); }
		internal static ushort OgreVertexElement_getSource( Ogre.VertexElement* e ) { return e->source; }
		internal static uint OgreVertexElement_getOffset( Ogre.VertexElement* e ) { return e->offset; }
		internal static int OgreVertexElement_getType( Ogre.VertexElement* e ) { return (int)e->type; }
		internal static int OgreVertexElement_getSemantic( Ogre.VertexElement* e ) { return (int)e->semantic; }
		internal static ushort OgreVertexElement_getIndex( Ogre.VertexElement* e ) { return e->index; }
	}
}
