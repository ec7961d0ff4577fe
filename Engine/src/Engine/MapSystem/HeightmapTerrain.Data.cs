using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	/// <summary>
	/// The terrain's data and cells. The heights come from a height file in the map's directory:
	/// heightmapSize x heightmapSize 16-bit little-endian values, 0 at the terrain's position and
	/// 65535 at heightRange above it, the rows from the far edge (+Y) to the near one as in an image.
	/// The terrain, horizontalSize wide and centred on its position, is cut into cells, each a static
	/// mesh object of the map with its levels of detail; the layers after the first are masked by a
	/// mask image each; a static body of the physics world holds the collision.
	/// </summary>
	public partial class HeightmapTerrain
	{
		public enum LODMethodTypes
		{
			/// <summary>One level of detail; the distance shows only in the textures.</summary>
			TextureBlending,
			/// <summary>Each cell draws the coarsest of its levels whose height error suits the camera's distance.</summary>
			Geomipmapping,
		}

		/// <summary>A texture layer; maskData (rows as in the mask image) says where it shows.</summary>
		internal class Layer
		{
			string name;
			internal byte[][] maskData;

			internal Layer( string name )
			{
				this.name = name;
			}

			public string Name
			{
				get { return name; }
			}
		}

		/// <summary>
		/// A square piece of the terrain from the height sample LODBackIndex to MaxCellIndex (both
		/// included): its object, with a coarse copy that casts the shadows (not with
		/// TextureBlending), its levels of detail and the tiles of its masked layers.
		/// </summary>
		internal class Cell
		{
			/// <summary>Indices into the cell's vertices (two triangles per quad) a step of samples wide.</summary>
			internal class Level
			{
				public HardwareIndexBuffer IndexBuffer;
				internal List<int> indices;
				/// <summary>The largest height difference between the samples and this level's triangles.</summary>
				internal float error;

				internal Level( List<int> indices )
				{
					this.indices = indices;
					IndexBuffer = createIndexBuffer( indices );
				}
			}

			/// <summary>A masked layer on the cell: its mask (0 to 1) at each vertex and the triangles where it shows.</summary>
			internal class Tile
			{
				internal int layer;
				internal HardwareVertexBuffer maskVertexBuffer;
				internal HardwareIndexBuffer maskIndexBuffer;
			}

			internal HeightmapTerrain terrain;
			internal Vec2i index;
			Vec2i lodBackIndex;
			Vec2i maxCellIndex;
			Vec2i tilesPosition;
			Vec2i texturePosition;
			internal Vec2i maskTileSize;

			public StaticMeshObject CellObject;
			public StaticMeshObject ShadowObject;
			public List<Level> Levels = new List<Level>();
			public List<Tile> Tiles = new List<Tile>();
			internal List<Cell> neighbors = new List<Cell>();
			internal float minDistanceToIntersectedAABB = -1;

			internal Cell( HeightmapTerrain terrain, Vec2i index )
			{
				this.terrain = terrain;
				this.index = index;
				lodBackIndex = index * terrain.cellSize;
				maxCellIndex = lodBackIndex + new Vec2i( terrain.cellSize, terrain.cellSize );
				terrain.ClampCellIndex( ref maxCellIndex );
			}

			public Vec2i LODBackIndex
			{
				get { return lodBackIndex; }
			}

			public Vec2i MaxCellIndex
			{
				get { return maxCellIndex; }
			}

			internal Vec2i Size
			{
				get { return maxCellIndex - lodBackIndex + new Vec2i( 1, 1 ); }
			}

			/// <summary>The cell's first mask texel and, in its mask page, the first texel of its tile.</summary>
			internal void calculateTilesPosition()
			{
				if( terrain.tilesPerPage == 0 )
					terrain.calculateTileSize();
				tilesPosition = terrain.CellToMaskIndex( lodBackIndex );
				Vec2i inPage = new Vec2i( index.X % terrain.tilesPerPage, index.Y % terrain.tilesPerPage );
				texturePosition = inPage * terrain.pageTileSize + new Vec2i( 1, 1 );
			}

			/// <summary>The mask texels that the cell covers along each side.</summary>
			internal void CalculateMaskTileSize()
			{
				maskTileSize = terrain.CellToMaskIndex( maxCellIndex ) - tilesPosition + new Vec2i( 1, 1 );
			}

			internal Vec2i GetTexturePosition()
			{
				return texturePosition;
			}

			internal Vec2i GetTilesPosition()
			{
				return tilesPosition;
			}

			/// <summary>
			/// lod0: the vertices (position, normal, mask page coordinate) are written anew from the
			/// heights; lods: the levels' height errors are measured anew.
			/// </summary>
			internal void UpdateVerticesGeometryBuffers( bool lod0, bool lods )
			{
				if( lod0 )
				{
					float[] data = new float[ Size.X * Size.Y * 8 ];
					int n = 0;
					for( int y = lodBackIndex.Y; y <= maxCellIndex.Y; y++ )
					{
						for( int x = lodBackIndex.X; x <= maxCellIndex.X; x++ )
						{
							Vec3 position = terrain.GetHeightData( new Vec2i( x, y ) );
							Vec3 normal = terrain.getNormalByIndex( new Vec2i( x, y ) );
							Vec2 maskPosition = terrain.getMaskPositionByIndexInCell( this, new Vec2i( x, y ) );
							foreach( float value in new float[] { position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z,
								maskPosition.X, maskPosition.Y } )
								data[ n++ ] = value;
						}
					}
					HardwareVertexBuffer buffer = CellObject.VertexData.VertexBufferBinding.GetBuffer( 0 );
					Marshal.Copy( data, 0, buffer.Lock( HardwareBuffer.LockOptions.Discard ), data.Length );
					buffer.Unlock();
				}
				if( lods )
				{
					for( int n = 1; n < Levels.Count; n++ )
						Levels[ n ].error = terrain.getLevelError( this, 1 << n );
				}
			}

			/// <summary>The level's error, or a neighbour's if larger, so that cells that meet tend to draw the same level.</summary>
			internal float GetLevelError( int level )
			{
				float error = Levels[ level ].error;
				foreach( Cell neighbor in neighbors )
					error = Math.Max( error, neighbor.Levels[ level ].error );
				return error;
			}

			internal void SetLevel( StaticMeshObject staticMeshObject, int level )
			{
				staticMeshObject.IndexData.SetIndexBuffer( Levels[ level ].IndexBuffer, false );
				staticMeshObject.IndexData.IndexStart = 0;
				staticMeshObject.IndexData.IndexCount = Levels[ level ].indices.Count;
			}
		}

		delegate void CellFunction( Cell cell );

		/// <summary>Return true to stop at this cell.</summary>
		delegate bool CellRayDelegate( Cell cell );

		/// <summary>Hands on the terrain's cells whose bounds the ray meets, nearest first.</summary>
		class CellRayEnumer
		{
			public Ray ray;
			public CellRayDelegate callback;
			public HeightmapTerrain terrain;
			public List<Cell> result;

			public bool Process( StaticMeshObject staticMeshObject, float distance )
			{
				Cell cell = staticMeshObject.UserData as Cell;
				if( cell == null || cell.terrain != terrain || staticMeshObject != cell.CellObject )
					return false;
				cell.minDistanceToIntersectedAABB = distance;
				result.Add( cell );
				return callback( cell );
			}
		}

		/// <summary>Stops at the first cell whose triangles (the finest level) the ray hits.</summary>
		class CellRayHitEnumer
		{
			public Ray ray;
			public HeightmapTerrain terrain;
			public Vec3 pos;
			public bool result;

			public bool Process( Cell cell )
			{
				List<Vec3> positions = null;
				cell.CellObject.VertexData.GetSomeGeometry( ref positions );
				result = terrain.cellRayHit( ray, positions, cell.Levels[ 0 ].indices, out pos );
				return result;
			}
		}

		class CellUpdateEnumer
		{
			public bool updateLod0Vertices;
			public bool updateLods;
			public HeightmapTerrain terrain;

			public void Process( Cell cell )
			{
				cell.UpdateVerticesGeometryBuffers( updateLod0Vertices, updateLods );
			}
		}

		/// <summary>Lists of cells for the ray queries, used again.</summary>
		class CellListPool
		{
			Stack<List<Cell>> free = new Stack<List<Cell>>();

			public List<Cell> Alloc()
			{
				return free.Count != 0 ? free.Pop() : new List<Cell>();
			}

			public void Free( List<Cell> list )
			{
				list.Clear();
				free.Push( list );
			}
		}

		/// <summary>A level whose height error is at most this share of the camera's distance is fine enough.</summary>
		const float lodErrorPerDistance = .002f;

		[FieldSerialize( "heightmapFile" )]
		string heightmapFile = "";
		[FieldSerialize( "heightmapSize" )]
		internal int heightmapSize = 64;
		[FieldSerialize( "maskSize" )]
		internal int maskSize = 64;
		[FieldSerialize( "horizontalSize" )]
		float horizontalSize = 100;
		[FieldSerialize( "heightRange" )]
		float heightRange = 10;
		[FieldSerialize( "castShadows" )]
		bool castShadows = true;
		LODMethodTypes lodMethod = LODMethodTypes.Geomipmapping;
		//the coarsest level of detail
		int maxLodLevel = 3;
		//height samples along a cell and along a collision tile
		int cellSize = 16;
		int collisionTileSize = 16;
		//the masks' directory in the map's directory
		string masksDirectory = "Masks";
		internal List<Layer> layers = new List<Layer>();

		//from the settings (calculateCoefficients, calculateTileSize): the terrain's bounds, the spacing
		//of the samples and of the mask texels and their inverses, the cells and collision tiles
		//along a side, the levels of detail, and the mask pages' layout
		Bounds terrainBounds;
		float sampleSpacing;
		float sampleSpacingInv;
		float maskTexelSpacing;
		float maskTexelSpacingInv;
		int cellCount;
		int collisionTileCount;
		byte lodLevelCount;
		int pageTileSize;
		int pageSize;
		float pageSizeInv;
		int tilesPerPage;
		int pageCount;

		//the heights (rows flipped), the normals (NaN: not yet computed) and the cells
		internal ushort[][] heightmap;
		internal Vec3[][] normals;
		internal Cell[][] cells;
		CellListPool cellListPool = new CellListPool();

		//the heights come from the height file, or start cleared; they have been read; the cells
		//are to take the masks and settings on the next frame
		bool needLoadData;
		bool needClearData;
		bool dataLoaded;
		bool needUpdateCells;

		//the collision: the static body, its height field, or its shape per collision tile
		internal Physics.Body collisionBody;
		internal Physics.HeightFieldShape heightFieldShape;
		Physics.MeshShape[] collisionTileShapes;

		/// <summary>Reads the layers, the child blocks "layer" with their names.</summary>
		protected internal override bool OnLoad( TextBlock block )
		{
			foreach( TextBlock child in block.Childs )
			{
				if( child.Name == "layer" )
					layers.Add( new Layer( child.GetAttribute( "name" ) ) );
			}
			return base.OnLoad( block );
		}

		/// <summary>The data is read on the first frame (OnRender).</summary>
		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( heightmapFile != "" )
				needLoadData = true;
			else
				needClearData = true;
		}

		protected override void OnDestroy()
		{
			destroyCells();
			destroyCollision();
			base.OnDestroy();
		}

		/// <summary>
		/// Reads the heights from the height file (or clears them), makes the cells, reads the masks
		/// and makes the collision; a height file that cannot be read is logged and leaves the heights
		/// cleared, a mask file likewise.
		/// </summary>
		void readData( bool clear )
		{
			dataLoaded = true;
			calculateCoefficients();
			heightmap = new ushort[ heightmapSize ][];
			for( int y = 0; y < heightmapSize; y++ )
				heightmap[ y ] = new ushort[ heightmapSize ];

			if( !clear )
			{
				string fileName = Path.Combine( Map.Instance.GetVirtualFileDirectory(), heightmapFile );
				try
				{
					byte[] data = new byte[ heightmapSize * heightmapSize * 2 ];
					using( Stream stream = VirtualFile.Open( fileName ) )
					{
						if( stream.Length != data.Length || stream.Read( data, 0, data.Length ) != data.Length )
							throw new Exception( string.Format( "it does not hold {0}x{0} 16-bit heights", heightmapSize ) );
					}
					for( int y = 0; y < heightmapSize; y++ )
						Buffer.BlockCopy( data, y * heightmapSize * 2, heightmap[ y ], 0, heightmapSize * 2 );
				}
				catch( Exception ex )
				{
					Log.Error( "HeightmapTerrain: The height file \"{0}\" cannot be read: {1}.", fileName, ex.Message );
				}
			}

			createCells();
			loadMasks();
			UpdateCollision( true );
			needUpdateCells = true;
		}

		void ClampCellIndex( ref Vec2i index )
		{
			if( index.X < 0 )
				index.X = 0;
			if( index.X >= heightmapSize )
				index.X = heightmapSize - 1;
			if( index.Y < 0 )
				index.Y = 0;
			if( index.Y >= heightmapSize )
				index.Y = heightmapSize - 1;
		}

		/// <summary>The world height of the sample.</summary>
		public float GetHeight( Vec2i index )
		{
			return terrainBounds.Minimum.Z + heightmap[ heightmapSize - 1 - index.Y ][ index.X ] * ( heightRange / 65535 );
		}

		float getHeightClampIndex( Vec2i index )
		{
			ClampCellIndex( ref index );
			return GetHeight( index );
		}

		/// <summary>Forgets what was derived from the heights: the normals are computed anew.</summary>
		void ClearFromGridHeightCache()
		{
			foreach( Vec3[] row in normals )
			{
				for( int x = 0; x < row.Length; x++ )
					row[ x ] = new Vec3( float.NaN, float.NaN, float.NaN );
			}
		}

		/// <summary>
		/// The cells' geometry anew (old: disposed first): a vertex buffer over the cell's samples and
		/// an index buffer per level of detail; the coarsest one is the shadow object's.
		/// </summary>
		void createGeometry( Cell cell, bool rebuild )
		{
			if( rebuild )
			{
				foreach( Cell.Level level in cell.Levels )
					level.IndexBuffer.Dispose();
				cell.Levels.Clear();
			}
			for( int n = 0; n < lodLevelCount; n++ )
				cell.Levels.Add( new Cell.Level( getGridIndices( cell.Size, 1 << n ) ) );

			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position, 0 );
			declaration.AddElement( 0, 12, VertexElementType.Float3, VertexElementSemantic.Normal, 0 );
			declaration.AddElement( 0, 24, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, 0 );
			List<byte[]> vertices = new List<byte[]>();
			for( int n = 0; n < cell.Size.X * cell.Size.Y; n++ )
				vertices.Add( new byte[ 32 ] );
			// The objects own their geometry: what they held before is disposed.
			cell.CellObject.VertexData = VertexData.CreateFromList( declaration, vertices );
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );
			cell.CellObject.IndexData = new IndexData();
			cell.SetLevel( cell.CellObject, 0 );
			if( cell.ShadowObject != null )
			{
				cell.ShadowObject.VertexData = cell.CellObject.VertexData;
				cell.ShadowObject.IndexData = new IndexData();
				cell.SetLevel( cell.ShadowObject, cell.Levels.Count - 1 );
			}
			cell.UpdateVerticesGeometryBuffers( true, true );
		}

		/// <summary>
		/// Two triangles per quad of a grid of size vertices (row by row), step vertices wide; a quad
		/// is split along its diagonal from its minimum corner, as GetHeight splits it.
		/// </summary>
		static List<int> getGridIndices( Vec2i size, int step )
		{
			List<int> indices = new List<int>();
			for( int y = 0; y < size.Y - 1; y += step )
			{
				for( int x = 0; x < size.X - 1; x += step )
				{
					int x1 = Math.Min( x + step, size.X - 1 ), y1 = Math.Min( y + step, size.Y - 1 );
					indices.AddRange( new int[] { y * size.X + x, y * size.X + x1, y1 * size.X + x1,
						y * size.X + x, y1 * size.X + x1, y1 * size.X + x } );
				}
			}
			return indices;
		}

		static HardwareIndexBuffer createIndexBuffer( List<int> indices )
		{
			HardwareIndexBuffer buffer = HardwareBufferManager.Instance.CreateIndexBuffer( HardwareIndexBuffer.IndexType._32Bit,
				indices.Count, HardwareBuffer.Usage.StaticWriteOnly, false );
			Marshal.Copy( indices.ToArray(), 0, buffer.Lock( HardwareBuffer.LockOptions.Discard ), indices.Count );
			buffer.Unlock();
			return buffer;
		}

		/// <summary>The largest height difference between the cell's samples and the triangles of the level step samples wide.</summary>
		float getLevelError( Cell cell, int step )
		{
			float error = 0;
			Vec2i back = cell.LODBackIndex, max = cell.MaxCellIndex;
			for( int y = back.Y; y <= max.Y; y++ )
			{
				for( int x = back.X; x <= max.X; x++ )
				{
					int x0 = back.X + ( x - back.X ) / step * step, y0 = back.Y + ( y - back.Y ) / step * step;
					int x1 = Math.Min( x0 + step, max.X ), y1 = Math.Min( y0 + step, max.Y );
					float fx = x1 > x0 ? (float)( x - x0 ) / ( x1 - x0 ) : 0, fy = y1 > y0 ? (float)( y - y0 ) / ( y1 - y0 ) : 0;
					float h00 = GetHeight( new Vec2i( x0, y0 ) ), h11 = GetHeight( new Vec2i( x1, y1 ) );
					float h = fx > fy ? h00 + fx * ( GetHeight( new Vec2i( x1, y0 ) ) - h00 ) + fy * ( h11 - GetHeight( new Vec2i( x1, y0 ) ) ) :
						h00 + fy * ( GetHeight( new Vec2i( x0, y1 ) ) - h00 ) + fx * ( h11 - GetHeight( new Vec2i( x0, y1 ) ) );
					error = Math.Max( error, Math.Abs( GetHeight( new Vec2i( x, y ) ) - h ) );
				}
			}
			return error;
		}

		/// <summary>
		/// Queues the cell at the coarsest level whose error suits the camera's distance; with a shadow
		/// object, the shadow maps take that instead.
		/// </summary>
		void cell_AddToRenderQueue( StaticMeshObject staticMeshObject, Camera camera, ref bool allowRender )
		{
			Cell cell = (Cell)staticMeshObject.UserData;
			if( cell.ShadowObject != null && camera.IsForShadowMapGeneration() )
			{
				allowRender = false;
				return;
			}
			float distance = ( staticMeshObject.Bounds.GetCenter() - camera.Position ).Length();
			int level = 0;
			while( level + 1 < cell.Levels.Count && cell.GetLevelError( level + 1 ) <= distance * lodErrorPerDistance )
				level++;
			cell.SetLevel( staticMeshObject, level );
		}

		void shadowObject_AddToRenderQueue( StaticMeshObject staticMeshObject, Camera camera, ref bool allowRender )
		{
			allowRender = camera.IsForShadowMapGeneration();
		}

		/// <summary>Gives each cell the cells beside it.</summary>
		void rebuildNeighborCells()
		{
			forEachCell( delegate( Cell cell )
			{
				cell.neighbors.Clear();
				foreach( Vec2i offset in new Vec2i[] { new Vec2i( -1, 0 ), new Vec2i( 1, 0 ), new Vec2i( 0, -1 ), new Vec2i( 0, 1 ) } )
				{
					Vec2i index = cell.index + offset;
					if( index.X >= 0 && index.Y >= 0 && index.X < cellCount && index.Y < cellCount )
						cell.neighbors.Add( getCell( index ) );
				}
			} );
		}

		void rebuildAllCells()
		{
			forEachCell( delegate( Cell cell )
			{
				createGeometry( cell, true );
			} );
		}

		void updateCastShadows()
		{
			forEachCell( delegate( Cell cell )
			{
				cell.CellObject.CastShadows = castShadows;
				if( cell.ShadowObject != null )
					cell.ShadowObject.CastShadows = castShadows;
			} );
		}

		/// <summary>
		/// No mask page textures are made (the masks reach the cells through their tiles); the pages
		/// are laid out anew for the next cells.
		/// </summary>
		void freePageBuffers()
		{
			tilesPerPage = 0;
		}

		/// <summary>
		/// Makes the mask tiles anew for the cells that cover part of the mask area from v0 to v1 (mask
		/// texels, both included). It walks the cells: the mask has more texels than there are cells.
		/// </summary>
		void rebuildMaskTiles( Vec2i v0, Vec2i v1 )
		{
			forEachCell( delegate( Cell cell )
			{
				Vec2i min = cell.GetTilesPosition(), max = min + cell.maskTileSize - new Vec2i( 1, 1 );
				if( max.X >= v0.X && min.X <= v1.X && max.Y >= v0.Y && min.Y <= v1.Y )
				{
					destroyData( cell );
					createMaskTiles( cell );
				}
			} );
		}

		/// <summary>A tile for each masked layer that shows on the cell.</summary>
		void createMaskTiles( Cell cell )
		{
			List<int> triangles = cell.Levels[ 0 ].indices;
			for( int layer = 1; layer < layers.Count; layer++ )
			{
				byte[][] mask = layers[ layer ].maskData;
				if( mask == null )
					continue;
				float[] values = new float[ cell.Size.X * cell.Size.Y ];
				for( int n = 0; n < values.Length; n++ )
				{
					Vec2i maskIndex = CellToMaskIndex( cell.LODBackIndex + new Vec2i( n % cell.Size.X, n / cell.Size.X ) );
					ClampMaskIndex( ref maskIndex );
					values[ n ] = mask[ maskSize - 1 - maskIndex.Y ][ maskIndex.X ] / 255.0f;
				}
				List<int> indices = new List<int>();
				for( int n = 0; n < triangles.Count; n += 3 )
				{
					if( values[ triangles[ n ] ] + values[ triangles[ n + 1 ] ] + values[ triangles[ n + 2 ] ] > 0 )
						indices.AddRange( triangles.GetRange( n, 3 ) );
				}
				if( indices.Count == 0 )
					continue;

				Cell.Tile tile = new Cell.Tile();
				tile.layer = layer;
				tile.maskVertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( 4, values.Length,
					HardwareBuffer.Usage.StaticWriteOnly, false );
				Marshal.Copy( values, 0, tile.maskVertexBuffer.Lock( HardwareBuffer.LockOptions.Discard ), values.Length );
				tile.maskVertexBuffer.Unlock();
				tile.maskIndexBuffer = createIndexBuffer( indices );
				cell.Tiles.Add( tile );
			}
		}

		/// <summary>
		/// recreate: the body is made anew, with a height field if the physics engine has them, else
		/// with a mesh shape per collision tile. Then its shapes take the heights.
		/// </summary>
		void UpdateCollision( bool recreate )
		{
			if( recreate )
			{
				destroyCollision();
				collisionBody = PhysicsWorld.Instance.CreateBody( terrainBounds.Minimum );
				if( PhysicsWorld.Instance.IsHeightFieldShapeSupported )
				{
					heightFieldShape = new Physics.HeightFieldShape();
					heightFieldShape.SampleCount = heightmapSize;
					heightFieldShape.SampleSpacing = sampleSpacing;
					collisionBody.Shapes.Add( heightFieldShape );
				}
				else
				{
					collisionTileCount = ( heightmapSize - 2 ) / collisionTileSize + 1;
					collisionTileShapes = new Physics.MeshShape[ collisionTileCount * collisionTileCount ];
				}
			}

			if( heightFieldShape != null )
				updateHeightFieldBody();
			else
			{
				for( int y = 0; y < collisionTileCount; y++ )
				{
					for( int x = 0; x < collisionTileCount; x++ )
						createCollisionShapeForTile( new Vec2i( x, y ) );
				}
			}
		}

		void updateHeightFieldBody()
		{
			float[] heights = new float[ heightmapSize * heightmapSize ];
			for( int y = 0; y < heightmapSize; y++ )
			{
				for( int x = 0; x < heightmapSize; x++ )
					heights[ y * heightmapSize + x ] = GetHeight( new Vec2i( x, y ) ) - collisionBody.Position.Z;
			}
			heightFieldShape.Heights = heights;
		}

		/// <summary>The tile's mesh shape anew: the triangles of its samples, split as GetHeight splits them.</summary>
		void createCollisionShapeForTile( Vec2i tile )
		{
			Vec2i min = tile * collisionTileSize;
			Vec2i max = min + new Vec2i( collisionTileSize, collisionTileSize );
			ClampCellIndex( ref max );
			Vec2i size = max - min + new Vec2i( 1, 1 );
			Physics.MeshShape shape = new Physics.MeshShape();
			shape.Vertices = new Vec3[ size.X * size.Y ];
			for( int n = 0; n < shape.Vertices.Length; n++ )
				shape.Vertices[ n ] = GetHeightData( min + new Vec2i( n % size.X, n / size.X ) ) - collisionBody.Position;
			shape.Indices = getGridIndices( size, 1 ).ToArray();

			int slot = tile.Y * collisionTileCount + tile.X;
			collisionBody.Shapes.Remove( collisionTileShapes[ slot ] );
			collisionTileShapes[ slot ] = shape;
			collisionBody.Shapes.Add( shape );
		}

		void destroyCollision()
		{
			if( collisionBody != null )
				PhysicsWorld.Instance.DestroyBody( collisionBody );
			collisionBody = null;
			heightFieldShape = null;
			collisionTileShapes = null;
		}
	}
}
