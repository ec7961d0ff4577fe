// Stands in for the native renderer (Ogre): meshes, sub-meshes, skeleton files, vertex data,
// declarations and buffer bindings. Meshes and skeletons are read from the XML form of the
// native formats (.mesh.xml, .skeleton.xml) through the wrappers' stream callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Engine.FileSystem;

namespace Ogre
{
	internal enum VertexElementType
	{
		VET_FLOAT1 = 0,
		VET_FLOAT2 = 1,
		VET_FLOAT3 = 2,
		VET_FLOAT4 = 3,
		VET_COLOUR = 4,
		VET_SHORT1 = 5,
		VET_SHORT2 = 6,
		VET_SHORT3 = 7,
		VET_SHORT4 = 8,
		VET_UBYTE4 = 9,
		VET_COLOUR_ARGB = 10,
		VET_COLOUR_ABGR = 11,
	}

	internal enum VertexElementSemantic
	{
		VES_POSITION = 1,
		VES_BLEND_WEIGHTS = 2,
		VES_BLEND_INDICES = 3,
		VES_NORMAL = 4,
		VES_DIFFUSE = 5,
		VES_SPECULAR = 6,
		VES_TEXTURE_COORDINATES = 7,
		VES_BINORMAL = 8,
		VES_TANGENT = 9,
	}

	internal unsafe partial struct VertexElement
	{
		public ushort source;
		public uint offset;
		public VertexElementType type;
		public VertexElementSemantic semantic;
		public ushort index;

		public static int getTypeSize( VertexElementType type )
		{
			switch( type )
			{
			case VertexElementType.VET_FLOAT1: return 4;
			case VertexElementType.VET_FLOAT2: return 8;
			case VertexElementType.VET_FLOAT3: return 12;
			case VertexElementType.VET_FLOAT4: return 16;
			case VertexElementType.VET_SHORT1: return 2;
			case VertexElementType.VET_SHORT2: return 4;
			case VertexElementType.VET_SHORT3: return 6;
			case VertexElementType.VET_SHORT4: return 8;
			default: return 4;
			}
		}

		public static ushort getTypeCount( VertexElementType type )
		{
			if( type <= VertexElementType.VET_FLOAT4 )
				return (ushort)( type - VertexElementType.VET_FLOAT1 + 1 );
			if( type >= VertexElementType.VET_SHORT1 && type <= VertexElementType.VET_SHORT4 )
				return (ushort)( type - VertexElementType.VET_SHORT1 + 1 );
			return (ushort)( type == VertexElementType.VET_UBYTE4 ? 4 : 1 );
		}

		public static VertexElementType getBaseType( VertexElementType type )
		{
			if( type <= VertexElementType.VET_FLOAT4 )
				return VertexElementType.VET_FLOAT1;
			if( type >= VertexElementType.VET_SHORT1 && type <= VertexElementType.VET_SHORT4 )
				return VertexElementType.VET_SHORT1;
			return type;
		}
	}

	internal unsafe partial struct VertexDeclaration
	{
		internal class Elements
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		List<IntPtr> List
		{
			get { fixed( VertexDeclaration* p = &this ) return NativeHeap.GetState<Elements>( p ).list; }
		}

		public uint getElementCount()
		{
			return (uint)List.Count;
		}

		public VertexElement* getElement( ushort index )
		{
			return (VertexElement*)List[ index ];
		}

		public void addElement( ushort source, uint offset, VertexElementType type, VertexElementSemantic semantic, ushort index )
		{
			VertexElement* e = NativeHeap.New<VertexElement>();
			e->source = source;
			e->offset = offset;
			e->type = type;
			e->semantic = semantic;
			e->index = index;
			List.Add( (IntPtr)e );
		}

		/// <summary>Orders by source, then semantic, then index, as the native sort does.</summary>
		public void sort()
		{
			List.Sort( delegate( IntPtr a, IntPtr b )
			{
				VertexElement* x = (VertexElement*)a, y = (VertexElement*)b;
				int r = x->source.CompareTo( y->source );
				if( r == 0 )
					r = x->semantic.CompareTo( y->semantic );
				return r != 0 ? r : x->index.CompareTo( y->index );
			} );
		}

		public ushort getMaxSource()
		{
			ushort max = 0;
			foreach( IntPtr e in List )
				max = Math.Max( max, ( (VertexElement*)e )->source );
			return max;
		}

		public int getVertexSize( ushort source )
		{
			int size = 0;
			foreach( IntPtr e in List )
			{
				if( ( (VertexElement*)e )->source == source )
					size += VertexElement.getTypeSize( ( (VertexElement*)e )->type );
			}
			return size;
		}

		public void destroy()
		{
			foreach( IntPtr e in List )
				NativeHeap.Delete( (void*)e );
			fixed( VertexDeclaration* p = &this )
				NativeHeap.Delete( p );
		}
	}

	internal unsafe partial struct VertexBufferBinding
	{
		internal class Bindings
		{
			public readonly SortedDictionary<ushort, IntPtr> map = new SortedDictionary<ushort, IntPtr>();
		}

		SortedDictionary<ushort, IntPtr> Map
		{
			get { fixed( VertexBufferBinding* p = &this ) return NativeHeap.GetState<Bindings>( p ).map; }
		}

		public HardwareVertexBufferSharedPtr* getBuffer( ushort index )
		{
			IntPtr p;
			return Map.TryGetValue( index, out p ) ? (HardwareVertexBufferSharedPtr*)p : null;
		}

		public IEnumerable<ushort> getIndexes()
		{
			return new List<ushort>( Map.Keys );
		}

		public void setBinding( ushort index, HardwareVertexBuffer* buffer )
		{
			HardwareVertexBufferSharedPtr* p = getBuffer( index );
			if( p == null )
			{
				p = NativeHeap.New<HardwareVertexBufferSharedPtr>();
				Map[ index ] = (IntPtr)p;
			}
			p->bind( buffer );
		}

		public void unsetBinding( ushort index )
		{
			HardwareVertexBufferSharedPtr* p = getBuffer( index );
			if( p == null )
				return;
			p->setNull();
			NativeHeap.Delete( p );
			Map.Remove( index );
		}

		public void destroy()
		{
			foreach( ushort index in getIndexes() )
				unsetBinding( index );
			fixed( VertexBufferBinding* p = &this )
				NativeHeap.Delete( p );
		}
	}

	/// <summary>48 bytes at most on x86; here the fields are read by name.</summary>
	internal unsafe partial struct VertexData
	{
		public VertexDeclaration* vertexDeclaration;
		public VertexBufferBinding* vertexBufferBinding;
		public int vertexStart;
		public int vertexCount;
	}

	internal unsafe partial struct SubMesh
	{
		public int useSharedVertices;
		public VertexData* vertexData;
		public IndexData* indexData;
		public sbyte* materialName;
	}

	internal unsafe partial struct MeshLodUsage
	{
		public float fromDepthSquared;
		public sbyte* manualName;
	}

	internal unsafe partial struct MeshPtr
	{
		public Mesh* pointer;
	}

	internal unsafe partial struct SkeletonPtr
	{
		public Skeleton* pointer;
	}

	internal unsafe partial struct Mesh
	{
		public sbyte* name;
		public VertexData* sharedVertexData;
		public int vertexBufferUsage;
		public int indexBufferUsage;
		public AxisAlignedBox bounds;
		public bool edgeListBuilt;
		public bool preparedForShadowVolumes;
		public SkeletonPtr skeleton;
		public MeshLodUsage lod0;

		internal class State
		{
			public readonly List<IntPtr> subMeshes = new List<IntPtr>();
			public readonly List<IntPtr> animations = new List<IntPtr>();
		}

		Mesh* Self
		{
			get { fixed( Mesh* p = &this ) return p; }
		}

		State MeshState
		{
			get { return NativeHeap.GetState<State>( Self ); }
		}

		public sbyte* getName() { return name; }
		public ushort getNumSubMeshes() { return (ushort)MeshState.subMeshes.Count; }
		public SubMesh* getSubMesh( ushort index ) { return (SubMesh*)MeshState.subMeshes[ index ]; }
		public ushort getNumAnimations() { return (ushort)MeshState.animations.Count; }
		public Animation* getAnimation( ushort index ) { return (Animation*)MeshState.animations[ index ]; }
		public bool isEdgeListBuilt() { return edgeListBuilt; }
		/// <summary>
		/// Only sets the flag. Ogre's buildEdgeList actually builds edge lists, but no edge data is
		/// ever made in this stub.
		/// </summary>
		public void buildEdgeList() { edgeListBuilt = true; }
		public void freeEdgeList() { edgeListBuilt = false; }
		public AxisAlignedBox* getBounds() { return &Self->bounds; }
		/// <summary>
		/// LOD is fixed at one level here: getNumLodLevels always returns 1, getLodLevel ignores
		/// its index and returns lod0, and removeLodLevels does nothing. Ogre reports and removes
		/// the mesh's real LOD levels.
		/// </summary>
		public bool isLodManual() { return false; }
		public ushort getNumLodLevels() { return 1; }
		public MeshLodUsage* getLodLevel( ushort index ) { return &Self->lod0; }
		public void removeLodLevels() { }
		public bool hasSkeleton() { return skeleton.pointer != null; }
		public SkeletonPtr* getSkeleton() { return &Self->skeleton; }
		/// <summary>
		/// Only sets the flag. Ogre's prepareForShadowVolume also reorganises the vertex buffers
		/// for stencil shadow extrusion.
		/// </summary>
		public void prepareForShadowVolume() { preparedForShadowVolumes = true; }

		public SubMesh* createSubMesh()
		{
			SubMesh* subMesh = NativeHeap.New<SubMesh>();
			subMesh->materialName = NativeHeap.CString( "BaseWhite" );
			MeshState.subMeshes.Add( (IntPtr)subMesh );
			return subMesh;
		}

		/// <summary>
		/// Adds a tangent element in a buffer of its own to every vertex data that has positions,
		/// normals and texture coordinates; each tangent follows the texture u direction of its
		/// triangles, made perpendicular to the normal.
		/// </summary>
		public void buildTangentVectors( VertexElementSemantic semantic, ushort sourceTexCoordSet, ushort index )
		{
			foreach( IntPtr s in MeshState.subMeshes )
			{
				SubMesh* subMesh = (SubMesh*)s;
				VertexData* data = subMesh->useSharedVertices != 0 ? sharedVertexData : subMesh->vertexData;
				if( data == null || subMesh->indexData == null )
					continue;
				Vector3[] positions = MeshLoader.Read( data, VertexElementSemantic.VES_POSITION );
				Vector3[] normals = MeshLoader.Read( data, VertexElementSemantic.VES_NORMAL );
				Vector3[] uvs = MeshLoader.Read( data, VertexElementSemantic.VES_TEXTURE_COORDINATES );
				if( positions == null || normals == null || uvs == null )
					continue;
				if( MeshLoader.Find( data, semantic ) == null )
				{
					ushort source = (ushort)( data->vertexDeclaration->getMaxSource() + 1 );
					data->vertexDeclaration->addElement( source, 0, VertexElementType.VET_FLOAT3, semantic, index );
					data->vertexBufferBinding->setBinding( source, HardwareVertexBuffer.New( 12, data->vertexCount, vertexBufferUsage, false ) );
				}
				Vector3[] tangents = new Vector3[ positions.Length ];
				int[] indices = MeshLoader.ReadIndices( subMesh->indexData );
				for( int n = 0; n + 2 < indices.Length; n += 3 )
				{
					int a = indices[ n ], b = indices[ n + 1 ], c = indices[ n + 2 ];
					float du1 = uvs[ b ].x - uvs[ a ].x, dv1 = uvs[ b ].y - uvs[ a ].y;
					float du2 = uvs[ c ].x - uvs[ a ].x, dv2 = uvs[ c ].y - uvs[ a ].y;
					float r = du1 * dv2 - du2 * dv1;
					if( r == 0 )
						continue;
					for( int k = 0; k < 3; k++ )
					{
						float e1 = MeshLoader.Get( positions[ b ], k ) - MeshLoader.Get( positions[ a ], k );
						float e2 = MeshLoader.Get( positions[ c ], k ) - MeshLoader.Get( positions[ a ], k );
						float t = ( e1 * dv2 - e2 * dv1 ) / r;
						foreach( int v in new int[] { a, b, c } )
							MeshLoader.Set( ref tangents[ v ], k, MeshLoader.Get( tangents[ v ], k ) + t );
					}
				}
				for( int v = 0; v < tangents.Length; v++ )
					tangents[ v ] = MeshLoader.Orthonormalize( tangents[ v ], normals[ v ] );
				MeshLoader.Write( data, semantic, tangents );
			}
		}
	}

	internal unsafe partial struct MeshManager
	{
		static MeshManager* singleton;
		static readonly Dictionary<string, IntPtr> meshes = new Dictionary<string, IntPtr>();

		public static ref MeshManager getSingleton()
		{
			if( singleton == null )
				singleton = NativeHeap.New<MeshManager>();
			return ref *singleton;
		}

		public Mesh* GetRealObject( MeshPtr* pointer )
		{
			return pointer->pointer;
		}

		public Mesh* getByName( string name )
		{
			IntPtr p;
			return meshes.TryGetValue( name.ToLower(), out p ) ? (Mesh*)p : null;
		}

		/// <summary>Reads the mesh file; null (with an error in the log) when it is missing or invalid.</summary>
		public MeshPtr* load( string name )
		{
			Mesh* mesh = getByName( name );
			if( mesh == null )
			{
				try
				{
					mesh = MeshLoader.Load( name );
				}
				catch( Exception e )
				{
					Root.logMessage( string.Format( "Error: cannot load mesh \"{0}\": {1}", name, e.Message ), LogMessageLevel.LML_CRITICAL );
					return null;
				}
				// Ogre's MeshManager::load throws when the resource cannot be found or read,
				// rather than returning null as this stub does.
				if( mesh == null )
				{
					Root.logMessage( string.Format( "Cannot locate resource {0}", name ), LogMessageLevel.LML_CRITICAL );
					return null;
				}
				meshes[ name.ToLower() ] = (IntPtr)mesh;
			}
			MeshPtr* ptr = NativeHeap.New<MeshPtr>();
			ptr->pointer = mesh;
			return ptr;
		}

		/// <summary>Frees the mesh with the data it owns, and the shared pointer.</summary>
		public void unload( MeshPtr* pointer )
		{
			Mesh* mesh = pointer->pointer;
			NativeHeap.Delete( pointer );
			string key = NativeHeap.ToNet( mesh->name ).ToLower();
			if( !meshes.ContainsKey( key ) )
				return;
			meshes.Remove( key );
			MeshLoader.Free( mesh );
		}

		public void unloadAll()
		{
			foreach( IntPtr mesh in new List<IntPtr>( meshes.Values ) )
				MeshLoader.Free( (Mesh*)mesh );
			meshes.Clear();
		}
	}

	internal unsafe partial struct SkeletonManager
	{
		static SkeletonManager* singleton;

		public static SkeletonManager* getSingletonPtr()
		{
			if( singleton == null )
				singleton = NativeHeap.New<SkeletonManager>();
			return singleton;
		}

		public Skeleton* GetRealObject( SkeletonPtr* pointer )
		{
			return pointer->pointer;
		}
	}

	internal unsafe partial struct Skeleton
	{
		internal class Animations
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		public static List<IntPtr> GetAnimations( Skeleton* skeleton )
		{
			return NativeHeap.GetState<Animations>( skeleton ).list;
		}
	}

	/// <summary>Reads resources through the wrappers' stream callbacks and builds meshes and skeletons from XML.</summary>
	internal static unsafe class MeshLoader
	{
		/// <summary>The whole resource, read through the archive and stream callbacks; null when missing.</summary>
		public static byte[] ReadResource( string name )
		{
			if( !Module1.ArchiveFileExists( null, NativeHeap.NativeString( name ) ) )
				return null;
			NativeStreamHandle* handle = Module1.AllocStreamHandle( NativeHeap.New<NativeStreamHandle>() );
			Module1.SetStreamTarget( handle, VirtualFile.Open( name ) );
			OgreVirtualDataStream stream;
			stream.archivePtr = handle->ptr;
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[ 4096 ];
			fixed( byte* p = buffer )
			{
				while( !Module1.IsStreamAtEnd( &stream ) )
					result.Write( buffer, 0, (int)Module1.ReadStreamData( &stream, p, (uint)buffer.Length ) );
			}
			Module1.CloseStream( &stream );
			Module1.FreeStreamHandle( handle );
			NativeHeap.Delete( handle );
			return result.ToArray();
		}

		static XmlElement ReadXml( string name )
		{
			byte[] data = ReadResource( name );
			if( data == null && !name.EndsWith( ".xml", StringComparison.OrdinalIgnoreCase ) )
				data = ReadResource( name + ".xml" );
			if( data == null )
				return null;
			XmlDocument document = new XmlDocument();
			document.Load( new MemoryStream( data ) );
			return document.DocumentElement;
		}

		static float F( XmlElement e, string attribute )
		{
			return float.Parse( e.GetAttribute( attribute ), CultureInfo.InvariantCulture );
		}

		static Vector3 V( XmlElement e, string a, string b, string c )
		{
			return e == null ? new Vector3() : new Vector3( F( e, a ), e.HasAttribute( b ) ? F( e, b ) : 0, e.HasAttribute( c ) ? F( e, c ) : 0 );
		}

		public static Mesh* Load( string name )
		{
			XmlElement root = ReadXml( name );
			if( root == null )
				return null;
			Mesh* mesh = NativeHeap.New<Mesh>();
			mesh->name = NativeHeap.CString( name );
			mesh->vertexBufferUsage = mesh->indexBufferUsage = 5;
			mesh->lod0.manualName = NativeHeap.CString( "" );
			Mesh.State state = NativeHeap.GetState<Mesh.State>( mesh );
			XmlElement shared = (XmlElement)root.SelectSingleNode( "sharedgeometry" );
			if( shared != null )
				mesh->sharedVertexData = ReadGeometry( shared, mesh );
			foreach( XmlElement e in root.SelectNodes( "submeshes/submesh" ) )
			{
				SubMesh* subMesh = mesh->createSubMesh();
				subMesh->materialName = NativeHeap.CString( e.GetAttribute( "material" ) );
				subMesh->useSharedVertices = e.GetAttribute( "usesharedvertices" ) == "true" ? 1 : 0;
				if( subMesh->useSharedVertices == 0 )
					subMesh->vertexData = ReadGeometry( (XmlElement)e.SelectSingleNode( "geometry" ), mesh );
				XmlNodeList faces = e.SelectNodes( "faces/face" );
				bool use32 = e.GetAttribute( "use32bitindexes" ) == "true";
				HardwareIndexBuffer* buffer = HardwareIndexBuffer.New( use32 ? 1 : 0, faces.Count * 3, mesh->indexBufferUsage, false );
				for( int n = 0; n < faces.Count * 3; n++ )
				{
					int v = int.Parse( ( (XmlElement)faces[ n / 3 ] ).GetAttribute( "v" + ( n % 3 + 1 ).ToString() ) );
					if( use32 )
						( (int*)buffer->buffer.data )[ n ] = v;
					else
						( (ushort*)buffer->buffer.data )[ n ] = (ushort)v;
				}
				subMesh->indexData = NativeHeap.New<IndexData>();
				subMesh->indexData->indexBuffer.bind( buffer );
				subMesh->indexData->indexCount = faces.Count * 3;
			}
			XmlElement link = (XmlElement)root.SelectSingleNode( "skeletonlink" );
			if( link != null )
				mesh->skeleton.pointer = LoadSkeleton( link.GetAttribute( "name" ) );
			foreach( XmlElement e in root.SelectNodes( "animations/animation" ) )
			{
				Animation* animation = Animation.New( e.GetAttribute( "name" ), F( e, "length" ) );
				foreach( XmlElement track in e.SelectNodes( "tracks/track" ) )
				{
					ushort handle = (ushort)( track.GetAttribute( "target" ) == "mesh" ? 0 : int.Parse( track.GetAttribute( "index" ) ) + 1 );
					// Tracks are created empty, with no keyframes or poses read from the file,
					// unlike Ogre's XML mesh serializer.
					Animation.CreateVertexTrack( animation, handle, track.GetAttribute( "type" ) == "pose" ?
						VertexAnimationType.Pose : VertexAnimationType.Morph );
				}
				state.animations.Add( (IntPtr)animation );
			}
			return mesh;
		}

		/// <summary>One interleaved buffer at source 0: position, then normal and texture coordinates when present.</summary>
		static VertexData* ReadGeometry( XmlElement geometry, Mesh* mesh )
		{
			VertexData* data = Module1.ConstructVertexData( (VertexData*)Module1.@new( sizeof( VertexData ) ) );
			XmlNodeList vertices = geometry.SelectNodes( "vertexbuffer/vertex" );
			data->vertexCount = vertices.Count;
			XmlElement first = (XmlElement)vertices[ 0 ];
			// Only the first vertex decides whether normals and texture coordinates exist.
			// Colours, tangents and any further texture coordinate sets are not read, whereas
			// Ogre's XML mesh serializer keeps every element the geometry declares.
			bool normals = first != null && first.SelectSingleNode( "normal" ) != null;
			bool uvs = first != null && first.SelectSingleNode( "texcoord" ) != null;
			VertexDeclaration* declaration = data->vertexDeclaration;
			declaration->addElement( 0, 0, VertexElementType.VET_FLOAT3, VertexElementSemantic.VES_POSITION, 0 );
			if( normals )
				declaration->addElement( 0, 12, VertexElementType.VET_FLOAT3, VertexElementSemantic.VES_NORMAL, 0 );
			if( uvs )
				declaration->addElement( 0, normals ? 24u : 12u, VertexElementType.VET_FLOAT2, VertexElementSemantic.VES_TEXTURE_COORDINATES, 0 );
			int size = declaration->getVertexSize( 0 );
			HardwareVertexBuffer* buffer = HardwareVertexBuffer.New( size, vertices.Count, mesh->vertexBufferUsage, false );
			for( int n = 0; n < vertices.Count; n++ )
			{
				XmlElement v = (XmlElement)vertices[ n ];
				float* p = (float*)( buffer->buffer.data + n * size );
				Vector3 position = V( (XmlElement)v.SelectSingleNode( "position" ), "x", "y", "z" );
				*(Vector3*)p = position;
				if( normals )
					*(Vector3*)( p + 3 ) = V( (XmlElement)v.SelectSingleNode( "normal" ), "x", "y", "z" );
				if( uvs )
					*(Vector2*)( p + ( normals ? 6 : 3 ) ) = new Vector2( V( (XmlElement)v.SelectSingleNode( "texcoord" ), "u", "v", "w" ).x,
						V( (XmlElement)v.SelectSingleNode( "texcoord" ), "u", "v", "w" ).y );
				if( mesh->bounds.extent == 0 )
					mesh->bounds.setExtents( position, position );
				else
					mesh->bounds.setExtents( Min( mesh->bounds.minimum, position ), Max( mesh->bounds.maximum, position ) );
			}
			data->vertexBufferBinding->setBinding( 0, buffer );
			NativeHeap.GetState<Owned>( data );
			return data;
		}

		static Vector3 Min( Vector3 a, Vector3 b ) { return new Vector3( Math.Min( a.x, b.x ), Math.Min( a.y, b.y ), Math.Min( a.z, b.z ) ); }
		static Vector3 Max( Vector3 a, Vector3 b ) { return new Vector3( Math.Max( a.x, b.x ), Math.Max( a.y, b.y ), Math.Max( a.z, b.z ) ); }

		/// <summary>Bones with their parents and the skeleton's animations; null when the file is missing.</summary>
		static Skeleton* LoadSkeleton( string name )
		{
			XmlElement root = ReadXml( name );
			if( root == null )
				return null;
			Skeleton* skeleton = NativeHeap.New<Skeleton>();
			Dictionary<string, IntPtr> bones = new Dictionary<string, IntPtr>();
			foreach( XmlElement e in root.SelectNodes( "bones/bone" ) )
			{
				Bone* bone = Skeleton.CreateBone( skeleton, e.GetAttribute( "name" ), null );
				// Only bone positions and parents are read. Bone rotations, scales and the
				// animations' tracks in the file are left out, while Ogre's skeleton serializer
				// loads them all.
				bone->position = V( (XmlElement)e.SelectSingleNode( "position" ), "x", "y", "z" );
				bones[ e.GetAttribute( "name" ) ] = (IntPtr)bone;
			}
			foreach( XmlElement e in root.SelectNodes( "bonehierarchy/boneparent" ) )
				( (Bone*)bones[ e.GetAttribute( "bone" ) ] )->parent = (Bone*)bones[ e.GetAttribute( "parent" ) ];
			foreach( XmlElement e in root.SelectNodes( "animations/animation" ) )
				Skeleton.GetAnimations( skeleton ).Add( (IntPtr)Animation.New( e.GetAttribute( "name" ), F( e, "length" ) ) );
			return skeleton;
		}

		public static void Free( Mesh* mesh )
		{
			Mesh.State state = NativeHeap.GetState<Mesh.State>( mesh );
			foreach( IntPtr s in state.subMeshes )
			{
				SubMesh* subMesh = (SubMesh*)s;
				if( subMesh->indexData != null )
				{
					subMesh->indexData->indexBuffer.setNull();
					NativeHeap.Delete( subMesh->indexData );
				}
				if( subMesh->vertexData != null && NativeHeap.FindState<Owned>( subMesh->vertexData ) != null )
					Module1.DestroyVertexData( subMesh->vertexData, 1 );
				NativeHeap.Delete( subMesh );
			}
			if( mesh->sharedVertexData != null )
				Module1.DestroyVertexData( mesh->sharedVertexData, 1 );
			foreach( IntPtr animation in state.animations )
				NativeHeap.Delete( (void*)animation );
			NativeHeap.Delete( mesh );
		}

		/// <summary>Marks vertex data the loader made, so unloading frees it; data set from outside is the wrapper's.</summary>
		internal class Owned
		{
		}

		public static VertexElement* Find( VertexData* data, VertexElementSemantic semantic )
		{
			for( ushort n = 0; n < data->vertexDeclaration->getElementCount(); n++ )
			{
				if( data->vertexDeclaration->getElement( n )->semantic == semantic )
					return data->vertexDeclaration->getElement( n );
			}
			return null;
		}

		/// <summary>The first two or three floats of the element for each vertex; null when there is no such element.</summary>
		public static Vector3[] Read( VertexData* data, VertexElementSemantic semantic )
		{
			VertexElement* e = Find( data, semantic );
			if( e == null )
				return null;
			HardwareVertexBuffer* buffer = data->vertexBufferBinding->getBuffer( e->source )->pointer;
			Vector3[] result = new Vector3[ data->vertexCount ];
			for( int n = 0; n < result.Length; n++ )
			{
				float* p = (float*)( buffer->buffer.data + n * buffer->vertexSize + e->offset );
				result[ n ] = new Vector3( p[ 0 ], p[ 1 ], e->type == VertexElementType.VET_FLOAT3 ? p[ 2 ] : 0 );
			}
			return result;
		}

		public static void Write( VertexData* data, VertexElementSemantic semantic, Vector3[] values )
		{
			VertexElement* e = Find( data, semantic );
			HardwareVertexBuffer* buffer = data->vertexBufferBinding->getBuffer( e->source )->pointer;
			for( int n = 0; n < values.Length; n++ )
				*(Vector3*)( buffer->buffer.data + n * buffer->vertexSize + e->offset ) = values[ n ];
		}

		public static int[] ReadIndices( IndexData* data )
		{
			HardwareIndexBuffer* buffer = data->indexBuffer.pointer;
			int[] result = new int[ data->indexCount ];
			for( int n = 0; n < result.Length; n++ )
				result[ n ] = buffer->type == 1 ? ( (int*)buffer->buffer.data )[ data->indexStart + n ] :
					( (ushort*)buffer->buffer.data )[ data->indexStart + n ];
			return result;
		}

		public static float Get( Vector3 v, int k ) { return k == 0 ? v.x : k == 1 ? v.y : v.z; }

		public static void Set( ref Vector3 v, int k, float value )
		{
			if( k == 0 ) v.x = value; else if( k == 1 ) v.y = value; else v.z = value;
		}

		/// <summary>t minus its part along n, normalised (Gram-Schmidt).</summary>
		public static Vector3 Orthonormalize( Vector3 t, Vector3 n )
		{
			float d = t.x * n.x + t.y * n.y + t.z * n.z;
			Vector3 r = new Vector3( t.x - n.x * d, t.y - n.y * d, t.z - n.z * d );
			float length = (float)Math.Sqrt( r.x * r.x + r.y * r.y + r.z * r.z );
			return length > 0 ? new Vector3( r.x / length, r.y / length, r.z / length ) : r;
		}
	}
}
