#region Using directives

using System;

#endregion Using directives

namespace Engine.Renderer
{
	/// <summary>
	/// A copy of one native element's fields; editing the declaration later does not update copies
	/// already handed out.
	/// </summary>
	public struct VertexElement
	{
		internal ushort source;
		internal int offset;
		internal VertexElementType type;
		internal VertexElementSemantic semantic;
		internal ushort index;

		/// <summary>
		/// Gets the index of the source binding this element refers to.
		/// </summary>
		public ushort Source
		{
			get { return source; }
		}
		/// <summary>
		/// Gets the offset in the buffer that this element starts at.
		/// </summary>
		public int Offset
		{
			get { return offset; }
		}
		/// <summary>
		/// Gets the data format of this element.
		/// </summary>
		public VertexElementType Type
		{
			get { return type; }
		}
		/// <summary>
		/// Gets the meaning of this element.
		/// </summary>
		public VertexElementSemantic Semantic
		{
			get { return semantic; }
		}
		/// <summary>
		/// Gets the index of this element if the semantic of this element is related to an array input.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Only valid for elements of type COLOR(_1-_4), TEX_COORD(_1-_8), TANGENT
		/// and BINORMAL.
		/// </para>
		/// <para>
		/// If all the tangent and texture coordinate indices.
		/// </para>
		/// </remarks>
		public ushort Index
		{
			get { return index; }
		}

		/// <summary>
		/// Gets the size of this element in bytes.
		/// </summary>
		/// <returns>The size of this element in bytes.</returns>
		public int GetSizeInBytes()
		{
			// Size comes from the native engine, e.g. Float3 gives 12 bytes.
			return (int)OgreNativeApi.OgreVertexElement_getTypeSize( (Ogre.VertexElementType)type );
		}
		/// <summary>
		/// Gets the size of the given type in bytes.
		/// </summary>
		/// <returns>The size of the given type in bytes.</returns>
		public static int GetTypeSize( VertexElementType type )
		{
			return (int)OgreNativeApi.OgreVertexElement_getTypeSize( (Ogre.VertexElementType)type );
		}
		/// <summary>
		/// Gets the number of values in the given type e.g. Tex_Coord_3 would return 3.
		/// </summary>
		/// <returns>
		/// The number of values in the given type, ie the number of individual
		/// values in 1 element of this type (e.g. Vector3 would return 3).
		/// </returns>
		public static ushort GetTypeCount( VertexElementType type )
		{
			// Element count of a type, e.g. Float3 gives 3 and Color gives 1.
			return OgreNativeApi.OgreVertexElement_getTypeCount( (Ogre.VertexElementType)type );
		}
		/// <summary>
		/// Multiples the type count by the supplied scalar.
		/// </summary>
		/// <remarks>
		/// Gives you the Engine.Renderer equivalent of e.g. Float2 * 4 = Float8.
		/// </remarks>
		public static VertexElementType MultiplyTypeCount( VertexElementType baseType, ushort count )
		{
			// Combines a base type with a count, e.g. Float1 with 3 gives Float3.
			return (VertexElementType)OgreNativeApi.OgreVertexElement_multiplyTypeCount(
				(Ogre.VertexElementType)baseType, count );
		}
		/// <summary>
		/// Utility method for extracting the base element type from a multi-element type.
		/// </summary>
		/// <remarks>
		/// For example Engine.Renderer.VertexElementType.Float3's base type is Engine.Renderer.VertexElementType.Float1.
		/// </remarks>
		public static VertexElementType GetBaseType( VertexElementType multiType )
		{
			return (VertexElementType)OgreNativeApi.OgreVertexElement_getBaseType(
				(Ogre.VertexElementType)multiType );
		}

		/// <summary>
		/// Gets the color vertex element type best suited to the render system in use.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The result of this function is determined based on the rendersystem
		/// in use - it will automatically only return a valid format that the
		/// RenderSystem is expecting. It will never give you a type which is not
		/// (for example) valid as an input to the most current vertex program
		/// specification or supported fixed function input.
		/// </para>
		/// </remarks>
		public static VertexElementType GetBestColorVertexElementType()
		{
			return (VertexElementType)OgreNativeApi.OgreVertexElement_getBestColorVertexElementType();
		}

		/// <summary>
		/// Used for readable logging; Source and Offset are left out.
		/// </summary>
		public override string ToString()
		{
			return string.Format( "Semantic: {0}; Type: {1}; Index: {2}",
				semantic, type, index );
		}

		/// <summary>
		/// Internal so that elements are only built from native data or by the renderer itself.
		/// </summary>
		internal VertexElement( ushort source, int offset, VertexElementType type,
			VertexElementSemantic semantic, ushort index )
		{
			this.source = source;
			this.offset = offset;
			this.type = type;
			this.semantic = semantic;
			this.index = index;
		}
	}

	/// <summary>
	/// The VertexDeclaration class defines the structure of the vertex inputs, whether
	/// that is the contents of hardware vertex buffers, or the inputs to a vertex program.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The OGRE engine is flexible about the structure of data passed in vertex buffers.
	/// The data is supplied in a series of streams, each of which has an associated VertexDeclaration
	/// to define the structure. Some shortcut
	/// declaration methods are provided for programmer convenience, which do most of the work:
	/// addElement is the alternate, more flexible approach; but most people will find
	/// the other declaration methods easier to use.
	/// </para>
	/// </remarks>
	public class VertexDeclaration
	{
		internal unsafe Ogre.VertexDeclaration* realObject;

		/// <summary>
		/// Cache for Elements; null means it must be rebuilt from the native declaration on next
		/// access.
		/// </summary>
		internal VertexElement[] elements;
		/// <summary>
		/// Gets the list of vertex elements making up this declaration.
		/// </summary>
		public unsafe VertexElement[] Elements
		{
			get
			{
				// Builds the cache once from native data; every later call returns the same array
				// until something clears it.
				if( elements == null )
				{
					int count = (int)OgreNativeApi.OgreVertexDeclaration_getElementCount( realObject );
					elements = new VertexElement[ count ];

					// Element positions in the array match the native indices, so an index
					// returned by FindElementBySemantic can be used here.
					for( int n = 0; n < elements.Length; n++ )
					{
						Ogre.VertexElement* realElement = OgreNativeApi.OgreVertexDeclaration_getElement(
							realObject, (ushort)n );

						VertexElement newElement;

						newElement.source = OgreNativeApi.OgreVertexElement_getSource( realElement );
						newElement.offset = (int)OgreNativeApi.OgreVertexElement_getOffset( realElement );
						// Native enum values are cast directly, so the managed and native enums
						// must stay numbered the same.
						newElement.type = (VertexElementType)OgreNativeApi.OgreVertexElement_getType( realElement );
						newElement.semantic = (VertexElementSemantic)OgreNativeApi.OgreVertexElement_getSemantic( realElement );
						newElement.index = OgreNativeApi.OgreVertexElement_getIndex( realElement );

						elements[ n ] = newElement;
					}
				}
				return elements;
			}
		}

		/// <summary>
		/// Sorts the elements in this vertex declaration so that they are laid out contiguously
		/// granted the current offsets and adjusting offsets and the overall vertex size accordingly.
		/// </summary>
		public unsafe void Sort()
		{
			OgreNativeApi.OgreVertexDeclaration_sort( realObject );
			// Sorting reorders elements and changes offsets, so the cached array is dropped to
			// force a rebuild.
			elements = null;
		}
		/// <summary>
		/// Gets the largest source index in this decl.
		/// </summary>
		public unsafe ushort GetMaxSource()
		{
			return OgreNativeApi.OgreVertexDeclaration_getMaxSource( realObject );
		}

		/// <summary>
		/// Finds an element with the given semantic, and with an index of 0.
		/// </summary>
		/// <param name="semantic"></param>
		/// <returns></returns>
		public int FindElementBySemantic( VertexElementSemantic semantic )
		{
			return FindElementBySemantic( semantic, 0 );
		}
		/// <summary>
		/// Finds an element with the given semantic and index.
		/// </summary>
		/// <returns>Index of the element found, -1 if not found.</returns>
		public unsafe int FindElementBySemantic( VertexElementSemantic semantic, ushort index )
		{
			// Queries the native object on every call rather than the cache, so the result holds
			// even when the cache is stale.
			for( uint i = 0; i < OgreNativeApi.OgreVertexDeclaration_getElementCount( realObject ); i++ )
			{
				Ogre.VertexElement* e = OgreNativeApi.OgreVertexDeclaration_getElement( realObject, (ushort)i );
				if( OgreNativeApi.OgreVertexElement_getSemantic( e ) == (int)semantic &&
					OgreNativeApi.OgreVertexElement_getIndex( e ) == index )
				{
					// The first match wins when several elements share a semantic and index.
					return (int)i;
				}
			}

			// Returns -1 for a missing element or an empty declaration.
			return -1;
		}

		/// <summary>
		/// Wraps a native declaration; the wrapper does not free it, so its lifetime belongs to the
		/// caller.
		/// </summary>
		internal unsafe VertexDeclaration( Ogre.VertexDeclaration* realObject )
		{
			this.realObject = realObject;
		}
	}
}
