/*
 * Wraps a native Ogre mesh for managed code, exposing its name, submeshes, shared vertex data,
 * bounds, LOD levels, skeleton and animations. Each member passes the stored handle to the
 * MeshManager singleton to reach the native mesh. Wrappers for submeshes, shared vertex data and
 * the skeleton are built on first access and cached in internal fields, so later calls get the
 * same objects. The GetSomeGeometry overloads flatten all submeshes into one position buffer,
 * optionally with normals, and one index buffer. The shared vertex block goes first, then each
 * submesh's own vertices, and indices are rebased to point into the combined buffer.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Utils;
#endregion Using directives

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a mesh.
	/// </summary>
	[LogicSystemBrowsable( true )]
	unsafe public partial class Mesh : IDisposable
	{
		/// <summary>
		/// Handle to the native mesh pointer. Members call MeshManager.GetRealObject on it each
		/// time instead of keeping a raw mesh pointer.
		/// </summary>
		internal Ogre.MeshPtr* pRealObjectPtr;
		internal bool loaded;

		public string Name
		{
			// Copies the native name into a new managed string on every call.
			get { return new string( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getName() ); }
		}

		/// <summary>
		/// SubMeshes of this Mesh.
		/// </summary>
		[TypeConverter( typeof( Utils.CollectionTypeConverter ) )]
		[Editor( typeof( SubMeshesCollectionEditor ), typeof( UITypeEditor ) )]
		public List<SubMesh> SubMeshes
		{
			get
			{
				// The list is filled once, on first access, with one wrapper per native submesh in
				// native order. For a mesh with 3 submeshes, list positions 0, 1 and 2 match
				// native indices 0, 1 and 2. Native submeshes added later by other paths are not
				// picked up.
				if( subMeshes == null )
				{
					subMeshes = new List<SubMesh>();

					for( int n = 0; n < ( int )Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getNumSubMeshes(); n++ )
						subMeshes.Add( new SubMesh( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getSubMesh( ( ushort )n ), this ) );
				}

				return subMeshes;
			}
		}
		internal List<SubMesh> subMeshes;

		public SubMesh CreateSubMesh()
		{
			// SubMeshes is read before the native submesh is created. If the lazy fill ran
			// afterwards, it would already wrap the new native submesh, and the Add below would
			// put a second wrapper for it in the list.
			List<SubMesh> list = SubMeshes;
			SubMesh subMesh = new SubMesh( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->createSubMesh(), this );
			list.Add( subMesh );

			//create VertexData
			subMesh.VertexData = new VertexData();

			return subMesh;
		}

		/////////////////////////////////////////

		/// <summary>
		/// Shared vertex data for the mesh. Optional - only used if indicated by the submeshes using it.
		/// </summary>
		[Browsable( false )]
		public VertexData SharedVertexData
		{
			get
			{
				// The result is cached once found. While the native mesh has no shared vertex data
				// this stays null, and the native pointer is checked again on the next call.
				if( sharedVertexData == null )
				{
					if( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->sharedVertexData != null )
						sharedVertexData = new VertexData( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->sharedVertexData, false );
				}

				return sharedVertexData;
			}
		}
		internal VertexData sharedVertexData;

		/// <summary>
		/// Automatically builds vertex tangent information for all submeshes, making them available when
		/// requesting a vertex declaration with vertex tangents included.
		/// </summary>
		public void BuildTangentVectors()
		{
			// Has the native mesh write tangents into the VES_TANGENT semantic, reading texture
			// coordinate set 0 and writing tangent index 0.
			Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->buildTangentVectors( Ogre.VertexElementSemantic.VES_TANGENT, 0, 0 );

			// The native build can change each vertex declaration, so every submesh's declaration
			// wrapper is visited and its element list is cleared. This stops the old element list,
			// from before tangents were added, from being kept.
			foreach( SubMesh subMesh in SubMeshes )
			{
				Ogre.SubMesh* ogreSubMesh = subMesh.realObject;
				VertexData vertexData;

				// Submeshes flagged to use shared vertices resolve to the mesh-level block. Other
				// submeshes get their own vertex data wrapper, created here if it is missing.
				if( ogreSubMesh->useSharedVertices != 0 )
					vertexData = SharedVertexData;
				else
				{
					if( subMesh.vertexData == null )
					{
						Ogre.VertexData* ogreVertexData = ogreSubMesh->vertexData;
						if( ogreVertexData != null )
							subMesh.vertexData = new VertexData( ogreVertexData, false );
					}
					vertexData = subMesh.vertexData;
				}

				// Creates a declaration wrapper over the native declaration if none exists yet, so
				// the clearing below always has an object to act on.
				if( vertexData.vertexDeclaration == null )
					vertexData.vertexDeclaration = new VertexDeclaration( vertexData.realObject->vertexDeclaration );
				vertexData.vertexDeclaration.elements = null;
			}
		}

		/// <summary>
		/// Whether to automatically build an edge list for this mesh when required (e.g. stencil shadows).
		/// </summary>
		[DefaultValue( false )]
		public bool EdgeList
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->isEdgeListBuilt(); }

			[param: MarshalAs( UnmanagedType.U1 )]
			set
			{
				// Setting true builds the native edge list and false frees it. The getter reports
				// whether the list currently exists rather than echoing the last value set.
				if( value )
					Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->buildEdgeList();
				else
					Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->freeEdgeList();
			}
		}

		/// <summary>
		/// Gets the bounding box for this mesh.
		/// </summary>
		[Browsable( false )]
		public Bounds Bounds
		{
			get
			{
				// Copies the native minimum and maximum corners into new Vec3 values. The returned
				// Bounds keeps no link to the native box.
				Ogre.AxisAlignedBox* box = Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getBounds();

				Vec3 min, max;

				Ogre.Vector3* nativeMax = box->getMaximum();
				max = new Vec3( nativeMax->x, nativeMax->y, nativeMax->z );

				Ogre.Vector3* nativeMin = box->getMinimum();
				min = new Vec3( nativeMin->x, nativeMin->y, nativeMin->z );

				return new Bounds( min, max );
			}
		}

		/////////////////////////////////////////

		public void GetSomeGeometry( out Vec3[] positions, out int[] indices )
		{
			// The first block counts vertices and indices and allocates arrays of exactly that
			// size. The second block copies the data into them.
			int positionsOffset = 0;
			int indicesOffset = 0;
			bool sharedVertexData = false;

			{
				// The shared block is included only when it exists and at least one submesh uses
				// it. Shared data that no submesh references is left out.
				if( SharedVertexData != null )
				{
					foreach( SubMesh subMesh in SubMeshes )
					{
						if( subMesh.realObject->useSharedVertices != 0 )
						{
							sharedVertexData = true;
							break;
						}
					}
				}

				int vertexCount = 0;
				int indexCount = 0;

				// Example: a shared block of 100 vertices, submesh A using it with 30 indices, and
				// submesh B with 20 own vertices and 12 indices. This gives 120 positions and 42
				// indices.
				if( sharedVertexData )
					vertexCount = ( int )SharedVertexData.realObject->vertexCount;

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
						vertexCount += ( int )subMesh.VertexData.realObject->vertexCount;

					indexCount += ( int )subMesh.IndexData.realObject->indexCount;
				}

				positions = new Vec3[ vertexCount ];
				indices = new int[ indexCount ];
			}

			{
				if( sharedVertexData )
				{
					// Shared vertices are copied to offset 0, so indices of shared-vertex
					// submeshes need no shift.
					SharedVertexData.GetSomeGeometryInternal( positions, null, 0 );
					positionsOffset = ( int )SharedVertexData.realObject->vertexCount;
				}

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
					{
						// Records where this submesh's vertices start and passes it as the base
						// for its indices. In the example above, B's local index 5 becomes 105.
						int thisSubMeshOffsetStart = positionsOffset;
						subMesh.VertexData.GetSomeGeometryInternal( positions, null, positionsOffset );
						positionsOffset += ( int )subMesh.VertexData.realObject->vertexCount;

						subMesh.IndexData.GetIndicesInternal( indices, indicesOffset, thisSubMeshOffsetStart );

						indicesOffset += ( int )subMesh.IndexData.realObject->indexCount;
					}
					else
					{
						// Shared-vertex submeshes index into the block at offset 0, so their base
						// is 0.
						subMesh.IndexData.GetIndicesInternal( indices, indicesOffset, 0 );
						indicesOffset += ( int )subMesh.IndexData.realObject->indexCount;
					}
				}
			}
		}

		public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals, out int[] indices )
		{
			// Follows the same layout as the positions-only array overload. Normals are written at
			// the same offsets as positions, so normals[i] belongs to positions[i].
			int positionsOffset = 0;
			int indicesOffset = 0;
			bool sharedVertexData = false;

			{
				if( SharedVertexData != null )
				{
					foreach( SubMesh subMesh in SubMeshes )
					{
						if( subMesh.realObject->useSharedVertices != 0 )
						{
							sharedVertexData = true;
							break;
						}
					}
				}

				int vertexCount = 0;
				int indexCount = 0;

				if( sharedVertexData )
					vertexCount = ( int )SharedVertexData.realObject->vertexCount;

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
						vertexCount += ( int )subMesh.VertexData.realObject->vertexCount;

					indexCount += ( int )subMesh.IndexData.realObject->indexCount;
				}

				positions = new Vec3[ vertexCount ];
				normals = new Vec3[ vertexCount ];
				indices = new int[ indexCount ];
			}

			{
				if( sharedVertexData )
				{
					SharedVertexData.GetSomeGeometryInternal( positions, normals, 0 );
					positionsOffset = ( int )SharedVertexData.realObject->vertexCount;
				}

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
					{
						int thisSubMeshOffsetStart = positionsOffset;
						subMesh.VertexData.GetSomeGeometryInternal( positions, normals, positionsOffset );
						positionsOffset += ( int )subMesh.VertexData.realObject->vertexCount;

						subMesh.IndexData.GetIndicesInternal( indices, indicesOffset, thisSubMeshOffsetStart );

						indicesOffset += ( int )subMesh.IndexData.realObject->indexCount;
					}
					else
					{
						subMesh.IndexData.GetIndicesInternal( indices, indicesOffset, 0 );
						indicesOffset += ( int )subMesh.IndexData.realObject->indexCount;
					}
				}
			}
		}

		public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices )
		{
			// List variant that reuses the caller's lists. A null list is created, and an existing
			// one is cleared, with its capacity raised to the counted total when it is smaller.
			// Earlier contents are lost, but repeated calls can avoid reallocating.
			bool sharedVertexData = false;

			// fill data
			{
				if( SharedVertexData != null )
				{
					foreach( SubMesh subMesh in SubMeshes )
					{
						if( subMesh.realObject->useSharedVertices != 0 )
						{
							sharedVertexData = true;
							break;
						}
					}
				}

				int positionsCount = 0;
				int indicesCount = 0;

				if( sharedVertexData )
					positionsCount = ( int )SharedVertexData.realObject->vertexCount;

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
						positionsCount += ( int )subMesh.VertexData.realObject->vertexCount;

					indicesCount += ( int )subMesh.IndexData.realObject->indexCount;
				}

				//positions
				if( positions == null )
					positions = new List<Vec3>( positionsCount );
				positions.Clear();
				if( positions.Capacity < positionsCount )
					positions.Capacity = positionsCount;

				//indices
				if( indices == null )
					indices = new List<int>( indicesCount );
				indices.Clear();
				if( indices.Capacity < indicesCount )
					indices.Capacity = indicesCount;
			}

			//------

			if( sharedVertexData )
			{
				// Appends the shared vertices at the end of the list. Because the list was just
				// cleared, they land at index 0.
				SharedVertexData.GetSomeGeometryInternal( positions, null );
			}

			foreach( SubMesh subMesh in SubMeshes )
			{
				Ogre.SubMesh* ogreSubMesh = subMesh.realObject;

				if( ogreSubMesh->useSharedVertices == 0 )
				{
					// The position count before this submesh's vertices are appended becomes the
					// base added to its indices.
					int countBeforeVertices = positions.Count;
					// Missing vertex and index wrappers are created here directly through the
					// fields, the same way BuildTangentVectors does.
					if( subMesh.vertexData == null )
					{
						Ogre.VertexData* ogreVertexData = ogreSubMesh->vertexData;
						if( ogreVertexData != null )
							subMesh.vertexData = new VertexData( ogreVertexData, false );
					}
					subMesh.vertexData.GetSomeGeometryInternal( positions, null );

					if( subMesh.indexData == null )
					{
						Ogre.IndexData* ogreIndexData = ogreSubMesh->indexData;
						if( ogreIndexData != null )
							subMesh.indexData = new IndexData( ogreIndexData, false );
					}
					subMesh.indexData.GetIndicesInternal( indices, countBeforeVertices );
				}
				else
				{
					if( subMesh.indexData == null )
					{
						Ogre.IndexData* ogreIndexData = ogreSubMesh->indexData;
						if( ogreIndexData != null )
							subMesh.indexData = new IndexData( ogreIndexData, false );
					}
					// Shared-vertex submeshes index from the start of the list, where the shared
					// block was appended.
					subMesh.indexData.GetIndicesInternal( indices, 0 );
				}
			}
		}

		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<int> indices )
		{
			// Same procedure as the list overload without normals, except that a third list
			// receives normals sized and filled in parallel with positions.
			bool sharedVertexData = false;

			// fill data
			{
				if( SharedVertexData != null )
				{
					foreach( SubMesh subMesh in SubMeshes )
					{
						if( subMesh.realObject->useSharedVertices != 0 )
						{
							sharedVertexData = true;
							break;
						}
					}
				}

				int positionsCount = 0;
				int indicesCount = 0;

				if( sharedVertexData )
					positionsCount = ( int )SharedVertexData.realObject->vertexCount;

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.realObject->useSharedVertices == 0 )
						positionsCount += ( int )subMesh.VertexData.realObject->vertexCount;

					indicesCount += ( int )subMesh.IndexData.realObject->indexCount;
				}

				//positions
				if( positions == null )
					positions = new List<Vec3>( positionsCount );
				positions.Clear();
				if( positions.Capacity < positionsCount )
					positions.Capacity = positionsCount;

				//normals
				if( normals == null )
					normals = new List<Vec3>( positionsCount );
				// Normals are sized by the vertex count, so they stay index-aligned with
				// positions.
				normals.Clear();
				if( normals.Capacity < positionsCount )
					normals.Capacity = positionsCount;

				//indices
				if( indices == null )
					indices = new List<int>( indicesCount );
				indices.Clear();
				if( indices.Capacity < indicesCount )
					indices.Capacity = indicesCount;
			}

			//------

			if( sharedVertexData )
			{
				SharedVertexData.GetSomeGeometryInternal( positions, normals );
			}

			foreach( SubMesh subMesh in SubMeshes )
			{
				Ogre.SubMesh* ogreSubMesh = subMesh.realObject;

				if( ogreSubMesh->useSharedVertices == 0 )
				{
					int countBeforeVertices = positions.Count;
					if( subMesh.vertexData == null )
					{
						Ogre.VertexData* ogreVertexData = ogreSubMesh->vertexData;
						if( ogreVertexData != null )
							subMesh.vertexData = new VertexData( ogreVertexData, false );
					}
					subMesh.vertexData.GetSomeGeometryInternal( positions, normals );

					if( subMesh.indexData == null )
					{
						Ogre.IndexData* ogreIndexData = ogreSubMesh->indexData;
						if( ogreIndexData != null )
							subMesh.indexData = new IndexData( ogreIndexData, false );
					}
					subMesh.indexData.GetIndicesInternal( indices, countBeforeVertices );
				}
				else
				{
					if( subMesh.indexData == null )
					{
						Ogre.IndexData* ogreIndexData = ogreSubMesh->indexData;
						if( ogreIndexData != null )
							subMesh.indexData = new IndexData( ogreIndexData, false );
					}
					subMesh.indexData.GetIndicesInternal( indices, 0 );
				}
			}
		}

		/////////////////////////////////////////

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsLodManual()
		{
			// Returns the native mesh's manual-LOD flag unchanged.
			return Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->isLodManual();
		}

		/// <summary>
		/// Lightweight handle made of the mesh and a level index. It holds no copies and reads the
		/// native LOD level each time a property is accessed.
		/// </summary>
		public struct LodUsage
		{
			internal Mesh mesh;
			internal int lodIndex;

			public float FromDepth
			{
				// The native level stores a squared distance, and the square root turns it back
				// into a distance. For example, 2500 gives 50.
				get { return MathFunctions.Sqrt( ( *Ogre.MeshManager.getSingleton().GetRealObject( mesh.pRealObjectPtr )->getLodLevel( ( ushort )lodIndex ) ).fromDepthSquared ); }
			}

			public string ManualName
			{
				get { return new string( Ogre.MeshManager.getSingleton().GetRealObject( mesh.pRealObjectPtr )->getLodLevel( ( ushort )lodIndex )->manualName ); }
			}

			internal LodUsage( Mesh mesh, int lodIndex )
			{
				this.mesh = mesh;
				this.lodIndex = lodIndex;
			}
		}

		public LodUsage[] GetLodLevels()
		{
			// Creates one handle for each level the native mesh reports. Their values reflect the
			// native mesh at the time they are read, not at the time of this call.
			int lodLevelsCount = ( int )Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getNumLodLevels();
			LodUsage[] result = new LodUsage[ lodLevelsCount ];

			for( int n = 0; n < lodLevelsCount; n++ )
			{
				result[ n ] = new LodUsage( this, n );
			}

			return result;
		}

		public void RemoveLodLevels()
		{
			Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->removeLodLevels();
		}

		/////////////////////////////////////////

		[Browsable( false )]
		public HardwareBuffer.Usage VertexBufferUsage
		{
			// Casts the native usage value directly to the managed enum, so the two enums must
			// share numeric values.
			get { return ( HardwareBuffer.Usage )Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->vertexBufferUsage; }
		}

		[Browsable( false )]
		public HardwareBuffer.Usage IndexBufferUsage
		{
			get { return ( HardwareBuffer.Usage )Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->indexBufferUsage; }
		}

		/////////////////////////////////////////

		public Skeleton Skeleton
		{
			get
			{
				// The skeleton is wrapped once and cached. It stays null when the mesh has no
				// skeleton or the SkeletonManager returns no native object.
				if( skeleton == null && Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->hasSkeleton() )
				{
					// The mesh returns a skeleton handle, which is resolved through the
					// SkeletonManager singleton to the native skeleton.
					Ogre.Skeleton* pSkeleton = Ogre.SkeletonManager.getSingletonPtr()->GetRealObject( Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->getSkeleton() );
					if( pSkeleton != null )
					{
						skeleton = new Skeleton( pSkeleton );
					}
				}

				return skeleton;
			}
		}
		internal Skeleton skeleton;

		internal List<Animation> animations;
		internal ReadOnlyCollection<Animation> animationsReadOnly;

		/// <summary>
		/// Gets an animation by the name given to it when it was created.
		/// </summary>
		/// <param name="name">The name of the Animation to retrieve.</param>
		/// <returns>The requested Animation, or null if there is no animation with the given name.</returns>
		public Animation GetAnimation( string name )
		{
			// Linear search in collection order using exact, case-sensitive string equality. The
			// first match wins, and null is returned when nothing matches.
			foreach( Animation animation in Animations )
			{
				if( animation.Name == name )
					return animation;
			}
			return null;
		}

		/// <summary>
		/// Prepares the mesh for stencil shadow operations.
		/// </summary>
		public void PrepareForShadowVolume()
		{
			Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr )->prepareForShadowVolume();
		}

		~Mesh()
		{
			// The finalizer passes false to mark disposal that did not come from an explicit
			// Dispose call.
			Dispose( false );
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			// Both branches call Cleanup, so the disposing flag does not change what happens here.
			if( disposing )
			{
				Cleanup();
			}
			else
			{
				Cleanup();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			// Suppressing finalization keeps the finalizer from running Cleanup a second time
			// after an explicit Dispose.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Editor attached to SubMeshes for property grids. It is built for List&lt;SubMesh&gt;,
		/// and returning None from GetEditStyle tells the grid that this editor offers no edit UI.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public class SubMeshesCollectionEditor : PropertyGridUtils.ModalDialogCollectionEditor
		{
			public SubMeshesCollectionEditor()
				: base( typeof( List<SubMesh> ) )
			{
			}

			public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
			{
				return UITypeEditorEditStyle.None;
			}
		}

	}
}
