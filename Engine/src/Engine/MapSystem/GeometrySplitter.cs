using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.MapSystem
{
	/// <summary>
	/// Cuts triangle geometry (vertices as byte arrays of one declaration) by a plane.
	/// </summary>
	internal static class GeometrySplitter
	{
		/// <summary>The triangles of one side; indexed output keeps the shared vertices shared.</summary>
		class Part
		{
			public List<byte[]> vertices = new List<byte[]>();
			public List<int> indices;
			Dictionary<int, int> newIndices;

			public Part( bool indexed )
			{
				if( indexed )
				{
					indices = new List<int>();
					newIndices = new Dictionary<int, int>();
				}
			}

			/// <summary>Adds a triangle corner; sourceIndex is -1 for a vertex made by the cut.</summary>
			public void Add( byte[] vertex, int sourceIndex )
			{
				if( indices == null )
				{
					vertices.Add( vertex );
					return;
				}
				int index;
				if( sourceIndex == -1 || !newIndices.TryGetValue( sourceIndex, out index ) )
				{
					index = vertices.Count;
					vertices.Add( vertex );
					if( sourceIndex != -1 )
						newIndices.Add( sourceIndex, index );
				}
				indices.Add( index );
			}

			/// <summary>Adds the convex polygon as a fan of triangles.</summary>
			public void AddPolygon( List<byte[]> polygon, List<int> sourceIndices )
			{
				for( int n = 1; n + 1 < polygon.Count; n++ )
				{
					Add( polygon[ 0 ], sourceIndices[ 0 ] );
					Add( polygon[ n ], sourceIndices[ n ] );
					Add( polygon[ n + 1 ], sourceIndices[ n + 1 ] );
				}
			}
		}

		/// <summary>
		/// Splits the triangles (indices in threes, or the vertices in threes when indices is null)
		/// by the plane: output 1 holds what is on its negative side, output 2 what is on its
		/// positive side; a triangle that crosses it is cut, the new vertices interpolated. A side
		/// with nothing gets nulls; without indices the outputs have none either.
		/// </summary>
		internal static void SplitByPlane( Plane plane, VertexDeclaration declaration, List<byte[]> vertices, List<int> indices,
			out List<byte[]> vertices1, out List<int> indices1, out List<byte[]> vertices2, out List<int> indices2 )
		{
			int positionOffset = declaration.Elements[ declaration.FindElementBySemantic( VertexElementSemantic.Position ) ].Offset;
			Part negative = new Part( indices != null );
			Part positive = new Part( indices != null );
			List<byte[]> polygon = new List<byte[]>();
			List<int> polygonIndices = new List<int>();
			int[] corner = new int[ 3 ];
			float[] distance = new float[ 3 ];

			int count = indices != null ? indices.Count : vertices.Count;
			for( int n = 0; n + 2 < count; n += 3 )
			{
				bool anyNegative = false, anyPositive = false;
				for( int k = 0; k < 3; k++ )
				{
					corner[ k ] = indices != null ? indices[ n + k ] : n + k;
					distance[ k ] = plane.GetDistance( VertexBytes.ReadVec3( vertices[ corner[ k ] ], positionOffset ) );
					anyNegative |= distance[ k ] < 0;
					anyPositive |= distance[ k ] > 0;
				}

				for( int side = 0; side < 2; side++ )
				{
					float sign = side == 0 ? -1 : 1;
					if( side == 0 ? !anyNegative && anyPositive : !anyPositive )
						continue;
					polygon.Clear();
					polygonIndices.Clear();
					for( int k = 0; k < 3; k++ )
					{
						int next = ( k + 1 ) % 3;
						if( distance[ k ] * sign >= 0 )
						{
							polygon.Add( vertices[ corner[ k ] ] );
							polygonIndices.Add( corner[ k ] );
						}
						if( distance[ k ] * distance[ next ] < 0 )
						{
							float t = distance[ k ] / ( distance[ k ] - distance[ next ] );
							polygon.Add( Interpolate( declaration, vertices[ corner[ k ] ], vertices[ corner[ next ] ], t ) );
							polygonIndices.Add( -1 );
						}
					}
					( side == 0 ? negative : positive ).AddPolygon( polygon, polygonIndices );
				}
			}

			vertices1 = negative.vertices.Count != 0 ? negative.vertices : null;
			indices1 = vertices1 != null ? negative.indices : null;
			vertices2 = positive.vertices.Count != 0 ? positive.vertices : null;
			indices2 = vertices2 != null ? positive.indices : null;
		}

		/// <summary>
		/// The vertex at t between a and b: float elements are interpolated, the others are taken
		/// from the nearer end.
		/// </summary>
		static byte[] Interpolate( VertexDeclaration declaration, byte[] a, byte[] b, float t )
		{
			byte[] result = (byte[])( t < .5f ? a : b ).Clone();
			foreach( VertexElement element in declaration.Elements )
			{
				if( element.Type > VertexElementType.Float4 )
					continue;
				for( int n = 0; n <= (int)element.Type; n++ )
				{
					int offset = element.Offset + n * 4;
					float value = BitConverter.ToSingle( a, offset ) * ( 1 - t ) + BitConverter.ToSingle( b, offset ) * t;
					Buffer.BlockCopy( BitConverter.GetBytes( value ), 0, result, offset, 4 );
				}
			}
			return result;
		}
	}
}
