using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.IO;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.PhysicsSystem;
using Engine.FileSystem;
using Engine.Utils;
using ContentType = Engine.FileSystem.VirtualDirectory.ContentType;

namespace Engine.MapSystem
{
	/// <summary>
	/// Represents a terrain for the <see cref="Engine.MapSystem.Map"/>.
	/// </summary>
	public partial class HeightmapTerrain : MapGeneralObject
	{
		/// <summary>
		/// Converts a world XY position to a heightmap sample index. It takes the offset from the
		/// terrain's minimum corner, scales it by the inverse sample spacing and truncates toward
		/// zero. Example: with minimum corner (-512,-512) and spacing 2, position (3,-1) gives
		/// (257.5,255.5), which becomes (257,255). The result is not clamped, and small negative
		/// offsets truncate to 0 rather than -1.
		/// </summary>
		public Vec2i GetCellIndexByPosition( Vec2 pos )
		{
			Vec2 p = ( pos - terrainBounds.Minimum.ToVec2() ) * sampleSpacingInv;
			return new Vec2i( (int)p.X, (int)p.Y );
		}

		/// <summary>
		/// Same conversion as GetCellIndexByPosition but at mask texel resolution. The result is
		/// unclamped, so pair it with ClampMaskIndex before indexing mask data.
		/// </summary>
		public Vec2i GetMaskIndexByPosition( Vec2 pos )
		{
			Vec2 p = ( pos - terrainBounds.Minimum.ToVec2() ) * maskTexelSpacingInv;
			return new Vec2i( (int)p.X, (int)p.Y );
		}

		/// <summary>
		/// Clamps each axis into [0, cellCount-1] so the index can address the cells grid.
		/// </summary>
		void ClampCellObjectIndex( ref Vec2i index )
		{
			if( index.X < 0 )
				index.X = 0;
			if( index.X >= cellCount )
				index.X = cellCount - 1;
			if( index.Y < 0 )
				index.Y = 0;
			if( index.Y >= cellCount )
				index.Y = cellCount - 1;
		}

		/// <summary>
		/// Clamps each axis into [0, collisionTileCount-1], the range of collision tiles walked by
		/// UpdateCollision.
		/// </summary>
		void ClampTileIndex( ref Vec2i index )
		{
			if( index.X < 0 )
				index.X = 0;
			if( index.X >= collisionTileCount )
				index.X = collisionTileCount - 1;
			if( index.Y < 0 )
				index.Y = 0;
			if( index.Y >= collisionTileCount )
				index.Y = collisionTileCount - 1;
		}

		/// <summary>
		/// Clamps each axis into [0, maskSize-1] so the index can address a layer's maskData rows
		/// and columns.
		/// </summary>
		public void ClampMaskIndex( ref Vec2i maskIndex )
		{
			if( maskIndex.X < 0 )
				maskIndex.X = 0;
			if( maskIndex.X >= maskSize )
				maskIndex.X = maskSize - 1;
			if( maskIndex.Y < 0 )
				maskIndex.Y = 0;
			if( maskIndex.Y >= maskSize )
				maskIndex.Y = maskSize - 1;
		}

		/// <summary>
		/// Maps a heightmap sample index to the index of the cell containing it by integer division
		/// by cellSize. Example: cellSize 32 and sample (70,5) give cell (2,0).
		/// </summary>
		Vec2i TilesInCellsIndex( Vec2i v )
		{
			return v / cellSize;
		}

		/// <summary>
		/// Maps a cell index to its page tile index. tilesPerPage must already be set by
		/// calculateTileSize, or this divides by zero.
		/// </summary>
		internal Vec2i CellToTileIndex( Vec2i cellIndex )
		{
			return cellIndex / tilesPerPage;
		}

		/// <summary>
		/// Multiplies before dividing so integer precision is kept. Example: index 100, cellCount
		/// 16 and maskSize 512 give 1600/512 = 3.
		/// </summary>
		Vec2i CellMaskIndex( Vec2i index )
		{
			return index * cellCount / maskSize;
		}

		/// <summary>
		/// Converts a heightmap sample index to a mask texel index, multiplying first. Example:
		/// maskSize 1024, heightmapSize 512 and sample 10 give texel 20.
		/// </summary>
		Vec2i CellToMaskIndex( Vec2i index )
		{
			return index * maskSize / heightmapSize;
		}

		/// <summary>
		/// Integer division by collisionTileSize gives the collision tile covering the index.
		/// </summary>
		Vec2i TileMaskIndex( Vec2i index )
		{
			return index / collisionTileSize;
		}

		public void SetHeightCoefficient( Vec2i index, float coef )
		{
			// Quantizes a 0..1 coefficient to the full ushort range, adding .5 so truncation
			// rounds. Example: 0.5 gives 32768.
			float c = coef * 65535 + .5f;
			// Heightmap rows are stored flipped in Y, so index.Y is read from the last row
			// backwards.
			heightmap[ heightmapSize - 1 - index.Y ][ index.X ] = (ushort)c;

			// Changes propagate only once a collision body exists. Then cached grid heights are
			// cleared, every cell's vertex buffers are rebuilt (not just the edited one) and
			// collision is updated, so each call costs a whole-terrain refresh.
			if( collisionBody != null )
			{
				ClearFromGridHeightCache();
				forEachCell( delegate ( Cell cell )
				{
					cell.UpdateVerticesGeometryBuffers( true, true );
				} );
				UpdateCollision( false );
			}
		}

		Vec3 GetHeightData( Vec2i index )
		{
			// Builds the world-space point of a sample: X and Y step from the minimum corner by
			// sampleSpacing, and Z comes from GetHeight. The index is not clamped here.
			float h = GetHeight( index );
			Vec3 min = terrainBounds.Minimum;
			return new Vec3( min.X + index.X * sampleSpacing,
				terrainBounds.Minimum.Y + index.Y * sampleSpacing, h );
		}

		public Vec2 GetPositionXY( Vec2i index )
		{
			// XY-only variant with no height lookup and no clamping, so out-of-grid indices give
			// positions outside the terrain.
			return terrainBounds.Minimum.ToVec2() + new Vec2( index.X * sampleSpacing,
				index.Y * sampleSpacing );
		}

		public Vec2 GetPositionXYByMaskIndex( Vec2i index )
		{
			// Gives the position of the texel's minimum corner, not its centre.
			return terrainBounds.Minimum.ToVec2() + new Vec2( index.X * maskTexelSpacing, index.Y * maskTexelSpacing );
		}

		Vec3 GetHeightDataClampIndex( Vec2i index )
		{
			// Clamping first makes lookups past the edge reuse the border sample.
			ClampCellIndex( ref index );
			return GetHeightData( index );
		}

		public float GetHeight( Vec2 pos )
		{
			// Interpolates height by intersecting a vertical ray with one of the two triangles of
			// the quad containing pos. The quad is split along the diagonal from v0 to the (+1,+1)
			// corner v1.
			Vec2i cell = GetCellIndexByPosition( pos );
			Vec3 v0 = GetHeightDataClampIndex( cell );

			// dir is true when the x offset inside the quad exceeds the y offset, selecting
			// triangle v0, (+1,0), v1; otherwise v0, v1, (0,+1) is used. Example: an offset of
			// (1.5,0.3) selects the first.
			bool dir = pos.X - v0.X > pos.Y - v0.Y;

			Vec3 v1 = new Vec3( v0.X + sampleSpacing, v0.Y + sampleSpacing,
				getHeightClampIndex( new Vec2i( cell.X + 1, cell.Y + 1 ) ) );

			Vec3 v2, v3;
			if( dir )
			{
				v2 = new Vec3( v0.X + sampleSpacing, v0.Y,
								getHeightClampIndex( new Vec2i( cell.X + 1, cell.Y ) ) );
				v3 = v1;
			}
			else
			{
				v2 = v1;
				v3 = new Vec3( v0.X, v0.Y + sampleSpacing,
					getHeightClampIndex( new Vec2i( cell.X, cell.Y + 1 ) ) );
			}

			// The ray starts half a unit above the top of the height range and its direction spans
			// heightRange+1, so it crosses the whole vertical extent and t is measured along that
			// direction.
			Ray ray = new Ray( new Vec3( pos.X, pos.Y, Position.Z + heightRange + .5f ),
				new Vec3( 0, 0, -heightRange - 1 ) );

			//triangle intersect inline
			Vec3 v10 = v2 - v0;
			// Only the ray parameter t is computed, without barycentric bound checks, because the
			// chosen triangle already covers pos in XY.
			Vec3 v20 = v3 - v0;
			Vec3 pvec = Vec3.Cross( ray.Direction, v20 );
			float det = Vec3.Dot( v10, pvec );

			Vec3 tvec = ray.Origin - v0;
			Vec3 qvec = Vec3.Cross( tvec, v10 );
			float invDet = 1.0f / det;
			float t = Vec3.Dot( v20, qvec ) * invDet;

			// The height is the Z where the ray meets the triangle's plane.
			return ray.Direction.Z *t + ray.Origin.Z;
		}

		protected internal override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			// Deferred rebuild: when flagged, cells are rebuilt (if created), shadows updated and
			// every mask tile over the full mask range rebuilt, then the flag is cleared.
			if( needUpdateCells )
			{
				if( cells != null )
					rebuildAllCells();

				updateCastShadows();

				rebuildMaskTiles( Vec2i.Zero, new Vec2i( maskSize - 1, maskSize - 1 ) );
				needUpdateCells = false;
			}

			if( needLoadData || needClearData )
			{
				if( !dataLoaded )
				{
					// clear is true only when clearing was requested without a load; a pending
					// load takes precedence.
					bool clear = !needLoadData;
					readData( clear );
				}
			}
		}

		Vec3 getNormalByIndex( Vec2i cell )
		{
			// Normals are cached lazily, and a NaN X marks an entry that needs computing.
			Vec3 normal = normals[ cell.Y ][ cell.X ];
			if( float.IsNaN( normal.X ) )
			{
				int startX = cell.X;
				int startY = cell.Y;

				normal = Vec3.Zero;
				// Sums the normals of up to four triangles around the sample, one per neighbouring
				// quadrant inside the grid. Example: corner (0,0) gets only the +X/+Y triangle.
				if( startX - 1 >= 0 && startY - 1 >= 0 )
					normal += Plane.FromPoints( GetHeightData( new Vec2i( startX - 1, startY ) ),
										GetHeightData( new Vec2i( startX - 1, startY - 1 ) ),
										GetHeightData( new Vec2i( startX, startY - 1 ) ) ).Normal;

				if( startX + 1 < heightmapSize && startY - 1 >= 0 )
					normal += Plane.FromPoints( GetHeightData( new Vec2i( startX, startY - 1 ) ),
										GetHeightData( new Vec2i( startX + 1, startY - 1 ) ),
										GetHeightData( new Vec2i( startX + 1, startY ) ) ).Normal;

				if( startX + 1 < heightmapSize && startY + 1 < heightmapSize )
					normal += Plane.FromPoints( GetHeightData( new Vec2i( startX + 1, startY ) ),
										GetHeightData( new Vec2i( startX + 1, startY + 1 ) ),
										GetHeightData( new Vec2i( startX, startY + 1 ) ) ).Normal;

				if( startX - 1 >= 0 && startY + 1 < heightmapSize )
					normal += Plane.FromPoints( GetHeightData( new Vec2i( startX, startY + 1 ) ),
										GetHeightData( new Vec2i( startX - 1, startY + 1 ) ),
										GetHeightData( new Vec2i( startX - 1, startY ) ) ).Normal;

				// The unweighted sum is normalized and stored, so later calls return the cached
				// value until the entry is reset to NaN.
				normal.Normalize();

				normals[ cell.Y ][ cell.X ] = normal;
			}
			return normal;
		}

		Vec2 getMaskPositionByIndexInCell( Cell cell, Vec2i index )
		{
			// Computes tilesPerPage lazily, because the page layout is needed before any mask
			// coordinate can be found.
			if( tilesPerPage == 0 )
				calculateTileSize();

			// The cell's texture origin in its page plus the sample's mask offset from the cell's
			// tile origin gives a texel. Adding .5 samples its centre, and multiplying by
			// pageSizeInv turns it into 0..1 texture coordinates.
			Vec2i tilePos = cell.GetTexturePosition() + ( CellToMaskIndex( index ) - cell.GetTilesPosition() );
			Vec2 pos = tilePos.ToVec2() + new Vec2( .5f, .5f );
			return pos * pageSizeInv;
		}

		Cell createCell( Vec2i cellIndex )
		{
			Cell cell = new Cell( this, cellIndex );

			//bounds
			Bounds bounds = Bounds.Cleared;

			// Bounds cover actual heights from LODBackIndex to MaxCellIndex inclusive, giving a
			// tight box for culling and map ray queries.
			for( int cy = cell.LODBackIndex.Y; cy <= cell.MaxCellIndex.Y; cy++ )
			{
				for( int cx = cell.LODBackIndex.X; cx <= cell.MaxCellIndex.X; cx++ )
					bounds.Add( GetHeightData( new Vec2i( cx, cy ) ) );
			}
			cell.CellObject = Map.Instance.CreateStaticMeshObject( bounds, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ) );
			// UserData lets render-queue and ray callbacks recover the cell from the static mesh
			// object.
			cell.CellObject.UserData = cell;
			cell.CellObject.AddToRenderQueue += cell_AddToRenderQueue;

			// Shadow objects are created only when LOD uses something other than texture blending.
			if( lodMethod != LODMethodTypes.TextureBlending )
			{
				cell.ShadowObject = Map.Instance.CreateStaticMeshObject( bounds, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ) );
				cell.ShadowObject.UserData = cell;
				cell.ShadowObject.AddToRenderQueue += shadowObject_AddToRenderQueue;
			}

			cell.CellObject.CastShadows = castShadows;
			if( cell.ShadowObject != null )
				cell.ShadowObject.CastShadows = castShadows;

			// Order matters: tile position is computed before geometry, and mask tile size last.
			cell.calculateTilesPosition();
			createGeometry( cell, false );
			cell.CalculateMaskTileSize();
			return cell;
		}

		void destroyCell( Cell cell )
		{
			// Tears down what createCell built: buffers, per-LOD index buffers and event hooks are
			// released before the mesh objects are destroyed, then the mask tiles are released.
			if( cell.CellObject.VertexData != null )
				cell.CellObject.VertexData.Dispose();
			if( cell.CellObject.IndexData != null )
				cell.CellObject.IndexData.Dispose();

			foreach( Cell.Level level in cell.Levels )
			{
				if( level.IndexBuffer != null )
				{
					level.IndexBuffer.Dispose();
					level.IndexBuffer = null;
				}
			}
			cell.Levels.Clear();
			cell.CellObject.AddToRenderQueue -= cell_AddToRenderQueue;
			Map.Instance.DestroyStaticMeshObject( cell.CellObject );

			if( cell.ShadowObject != null )
			{
				cell.ShadowObject.AddToRenderQueue -= shadowObject_AddToRenderQueue;
				Map.Instance.DestroyStaticMeshObject( cell.ShadowObject );
			}

			destroyData( cell );
		}

		void destroyData( Cell cell )
		{
			// Each tile is expected to hold both mask buffers; the list is emptied after disposal.
			foreach( Cell.Tile tile in cell.Tiles )
			{
				tile.maskVertexBuffer.Dispose();
				tile.maskIndexBuffer.Dispose();
			}
			cell.Tiles.Clear();
		}

		void calculateCoefficients()
		{
			// Example: horizontalSize 1024 and heightmapSize 512 give spacing 2 and an inverse of
			// 0.5. The bounds are centred on Position in XY and rise heightRange above Position.Z.
			sampleSpacing = horizontalSize / heightmapSize;
			sampleSpacingInv = 1 / sampleSpacing;
			maskTexelSpacing = horizontalSize / maskSize;
			maskTexelSpacingInv = 1 / maskTexelSpacing;
			terrainBounds = Position + new Bounds( new Vec3( -horizontalSize * .5f, -horizontalSize * .5f, 0 ),
				new Vec3( horizontalSize * .5f, horizontalSize * .5f, heightRange ) );

			lodLevelCount = 1;
			// Adds one level per doubling below cellSize. Example: cellSize 32 iterates n = 1, 2,
			// 4, 8, 16, giving 6 levels, capped at maxLodLevel+1 and forced to 1 for texture
			// blending.
			for( int n = 1; n < cellSize; n *= 2 )
				lodLevelCount++;
			if( lodLevelCount > maxLodLevel + 1 )
				lodLevelCount = (byte)( maxLodLevel + 1 );
			if( lodMethod == LODMethodTypes.TextureBlending )
				lodLevelCount = 1;

			// Fills the normal cache with NaN so getNormalByIndex recomputes each entry on demand.
			normals = new Vec3[ heightmapSize ][];
			for( int y = 0; y < heightmapSize; y++ )
			{
				normals[ y ] = new Vec3[ heightmapSize ];
				for( int x = 0; x < heightmapSize; x++ )
					normals[ y ][ x ] = new Vec3( float.NaN, float.NaN, float.NaN );
			}
		}

		void calculateTileSize()
		{
			// Mask texels per cell plus 3. Example: cellSize 32, maskSize 1024 and heightmapSize
			// 512 give 64+3 = 67.
			pageTileSize = ( cellSize * maskSize ) / heightmapSize + 3;

			// The page starts at 512 and doubles until one tile fits.
			pageSize = 512;
			while( pageTileSize > pageSize )
				pageSize *= 2;
			pageSizeInv = 1 / (float)pageSize;

			// Example: 512/67 gives 7 tiles per page; with cellCount 16, 16/7 leaves remainder 2,
			// so pageCount rounds up to 3.
			tilesPerPage = pageSize / pageTileSize;
			pageCount = cellCount / tilesPerPage;
			if( cellCount % tilesPerPage != 0 )
				pageCount++;

			// Asserts that the last cell's page index stays below pageCount.
			Trace.Assert( CellToTileIndex( new Vec2i( cellCount - 1, 0 ) ).X < pageCount );
		}

		void createCells()
		{
			// Existing cells are destroyed first. heightmapSize must be a multiple of cellSize;
			// for example 512/32 gives 16 cells per side.
			destroyCells();

			cellCount = heightmapSize / cellSize;
			Trace.Assert( heightmapSize % cellSize == 0 );

			cells = new Cell[ cellCount ][];
			for( int y = 0; y < cellCount; y++ )
				cells[ y ] = new Cell[ cellCount ];

			//cells
			for( int y = 0; y < cellCount; y++ )
			{
				for( int x = 0; x < cellCount; x++ )
				{
					Cell cell = createCell( new Vec2i( x, y ) );
					if( cell != null )
						cells[ y ][ x ] = cell;
				}
			}
			// Neighbour links are built only after the full grid exists, since each cell refers to
			// adjacent ones.
			rebuildNeighborCells();
		}

		void destroyCells()
		{
			// Page buffers are freed even when no cells exist, and after teardown cells is null,
			// so a second call only frees page buffers.
			freePageBuffers();

			if( cells == null )
				return;
			for( int y = 0; y < cellCount; y++ )
			{
				for( int x = 0; x < cellCount; x++ )
				{
					Cell cell = cells[ y ][ x ];
					if( cell != null )
					{
						destroyCell( cell );
						cells[ y ][ x ] = null;
					}
				}
			}
			cells = null;
		}

		Cell getCell( Vec2i cell )
		{
			// No bounds check; callers clamp with ClampCellObjectIndex.
			return cells[ cell.Y ][ cell.X ];
		}

		bool getCellsByRay( Ray ray, CellRayDelegate callback )
		{
			CellRayEnumer enumer = new CellRayEnumer();
			enumer.ray = ray;
			enumer.callback = callback;
			enumer.terrain = this;
			// Cells reached during the map query are gathered into a pooled list.
			enumer.result = cellListPool.Alloc();

			bool ret = Map.Instance.GetStaticMeshObjectsByRay( enumer.ray, enumer.Process );

			// Resets each gathered cell's distance marker to -1 so the next query starts fresh,
			// then returns the list to the pool.
			foreach( Cell cell in enumer.result )
				cell.minDistanceToIntersectedAABB = -1;

			cellListPool.Free( enumer.result );

			return ret;
		}

		//returns hit pos in world coordinates
		bool cellRayHit( Ray ray, List<Vec3> vertex, List<int> indecies, out Vec3 result )
		{
			// Every index triple is tested. Among hits it keeps the one whose triangle centroid is
			// closest to the ray origin by squared distance, not the nearest hit point, with -1
			// meaning no hit yet.
			result = Vec3.Zero;
			float minDist = -1;

			for( int i = 0; i < indecies.Count; i += 3 )
			{
				Vec3 p0 = vertex[ indecies[ i + 0 ] ];
				Vec3 p1 = vertex[ indecies[ i + 1 ] ];
				Vec3 p2 = vertex[ indecies[ i + 2 ] ];

				Vec3 pos;
				if( MathUtils.IntersectTriangleRay( p0, p1, p2, ray, out pos ) )
				{
					Vec3 aabbCenter = ( p0 + p1 + p2 ) * ( 1.0f / 3.0f );
					float dist = ( ray.Origin - aabbCenter ).LengthSqr();

					if( minDist == -1 || dist < minDist )
					{
						minDist = dist;
						result = pos;
					}
				}
			}

			return minDist != -1;
		}

		/// <summary>
		/// Gets position on map under specified ray.
		/// </summary>
		/// <param name="ray">The ray.</param>
		/// <param name="pos">The result position.</param>
		/// <returns><b>true</b> if intersected; overwise, <b>false</b>.</returns>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool GetPositionByRay( Ray ray, out Vec3 pos )
		{
			// The cell ray query feeds CellRayHitEnumer.Process; pos stays Vec3.Zero and the
			// result false when Process never sets them.
			CellRayHitEnumer enumer = new CellRayHitEnumer();
			enumer.ray = ray;
			enumer.terrain = this;
			enumer.pos = Vec3.Zero;
			enumer.result = false;

			getCellsByRay( enumer.ray, enumer.Process );
			pos = enumer.pos;
			return enumer.result;
		}

		void forEachCellInArea( Vec2i v0, Vec2i v1, CellFunction callFunction )
		{
			// Inclusive bounds with no clamping, and cells must be allocated; null entries are
			// skipped.
			for( int y = v0.Y; y <= v1.Y; y++ )
			{
				for( int x = v0.X; x <= v1.X; x++ )
				{
					Cell cell = cells[ y ][ x ];
					if( cell != null )
						callFunction( cell );
				}
			}
		}

		void forEachCell( CellFunction callFunction )
		{
			// Returns without calling back when cells are not yet created.
			if( cells == null )
				return;

			forEachCellInArea( Vec2i.Zero, new Vec2i( cellCount - 1, cellCount - 1 ), callFunction );
		}

		/// <summary>
		/// Schedules updating tile area. The update will be performed in the next frame.
		/// </summary>
		/// <param name="updatedCellIndices">Bound of the area in the terrain cells.</param>
		/// <param name="updateLod0Vertices">Need to update LOD0 vertices.</param>
		/// <param name="updateLods">Need to update LODs.</param>
		public void UpdateVerticesGeometryBuffers( Recti updatedCellIndices, bool updateLod0Vertices, bool updateLods )
		{
			CellUpdateEnumer enumer = new CellUpdateEnumer();
			enumer.updateLod0Vertices = updateLod0Vertices;
			enumer.updateLods = updateLods;
			enumer.terrain = this;

			// The area is treated as heightmap sample indices and widened by 2 on each side,
			// because normals at the edge depend on neighbouring samples.
			Vec2i tile0 = updatedCellIndices.Minimum - new Vec2i( 2, 2 );
			Vec2i tile1 = updatedCellIndices.Maximum + new Vec2i( 2, 2 );
			ClampCellIndex( ref tile0 );
			ClampCellIndex( ref tile1 );

			//normals
			for( int y = tile0.Y; y <= tile1.Y; y++ )
			{
				for( int x = tile0.X; x <= tile1.X; x++ )
					normals[ y ][ x ] = new Vec3( float.NaN, float.NaN, float.NaN );
			}

			// Converts the sample range to cells. Example: samples 40..50 with cellSize 32 widen
			// to 38..52, which is cell 1 only.
			Vec2i n1 = TilesInCellsIndex( tile0 );
			Vec2i n2 = TilesInCellsIndex( tile1 );
			ClampCellObjectIndex( ref n1 );
			ClampCellObjectIndex( ref n2 );
			forEachCellInArea( n1, n2, enumer.Process );
		}

		/// <summary>
		/// Schedules updating phsx collision. The update will be performed in the next frame.
		/// </summary>
		/// <param name="updatedCellIndices">Bound of the area in the terrain cells.</param>
		public void UpdateCollision( Recti updatedCellIndices )
		{
			// With height field support and an existing shape, the whole height field body is
			// rebuilt and the area is ignored. With support but no shape, nothing happens.
			if( PhysicsWorld.Instance.IsHeightFieldShapeSupported )
			{
				if( heightFieldShape != null )
				{
					updateHeightFieldBody();
					return;
				}
			}
			else
			{
				// Without height field support, the collision shape of each tile covering the
				// widened area is recreated.
				Vec2i tile0 = TileMaskIndex( updatedCellIndices.Minimum - new Vec2i( 2, 2 ) );
				Vec2i tile1 = TileMaskIndex( updatedCellIndices.Maximum + new Vec2i( 2, 2 ) );
				ClampTileIndex( ref tile0 );
				ClampTileIndex( ref tile1 );
				for( int y = tile0.Y; y <= tile1.Y; y++ )
				{
					for( int x = tile0.X; x <= tile1.X; x++ )
						createCollisionShapeForTile( new Vec2i( x, y ) );
				}
			}
		}

		bool loadMasks()
		{
			string directory = Path.Combine( Map.Instance.GetVirtualFileDirectory(), masksDirectory );
			// Layer 0 has no mask file; each later layer loads one named from its index under
			// masksDirectory.
			for( int n = 1; n < layers.Count; n++ )
			{
				Layer layer = layers[ n ];
				string fileName = Path.Combine( directory, string.Format( global::StringDecoder.DecodeBase64( "TQBhAHMAawB7ADAAfQAuAHAAbgBnAA==" ), n ) );

				// The mask is allocated zeroed before any check, so a failed load leaves zeros.
				layer.maskData = new byte[ maskSize ][];
				for( int y = 0; y < maskSize; y++ )
					layer.maskData[ y ] = new byte[ maskSize ];

				// A missing file aborts the whole load with false and leaves later layers
				// unallocated. Other failures only log and continue, and the result is still true.
				if( !VirtualFile.Exists( fileName ) )
				{
					Log.Error( "", layer.Name, fileName );
					return false;
				}

				try
				{
					byte[] data;
					Vec2i imageSize;
					int depth;
					PixelFormat format;
					int numFaces;
					int numMipmaps;
					if( !ImageManager.Load( fileName, out data, out imageSize, out depth, out format,
						out numFaces, out numMipmaps ) )
					{
						Log.Error( "", fileName );
						continue;
					}

					if( imageSize.X != maskSize || imageSize.Y != maskSize )
					{
						Log.Error( "", layer.Name, fileName );
						continue;
					}

					// Only single-channel 8-bit images are accepted, so each pixel byte maps
					// straight to a mask byte.
					if( format != PixelFormat.L8 && format != PixelFormat.A8 )
					{
						Log.Error( "", layer.Name, fileName );
						continue;
					}

					// Row y of the flat image starts at y*maskSize.
					for( int y = 0; y < maskSize; y++ )
						Array.Copy( data, y * maskSize, layer.maskData[ y ], 0, maskSize );
				}
				catch( Exception ex )
				{
					Log.Error( "", fileName, ex.Message );
				}
			}
			return true;
		}

		void saveMasks()
		{
			try
			{
				string directory = Path.Combine( Map.Instance.GetRealFileDirectory(), masksDirectory );
				// One flat buffer is reused for every layer's rows.
				byte[] data = new byte[ maskSize * maskSize ];

				for( int n = 1; n < layers.Count; n++ )
				{
					Layer layer = layers[ n ];
					if( layer.maskData != null )
					{
						for( int y = 0; y < maskSize; y++ )
							Array.Copy( layer.maskData[ y ], 0, data, y * maskSize, maskSize );

						string fileName = Path.Combine( directory, string.Format( global::StringDecoder.DecodeBase64( "TQBhAHMAawB7ADAAfQAuAHAAbgBnAA==" ), n ) );
						ImageManager.Save( fileName, data, new Vec2i( maskSize, maskSize ), 1,
							PixelFormat.A8, 1, 0 );
					}
				}

				// Deletes mask files for indices from layers.Count up to 99 so files beyond the
				// current layer count are removed. Any exception logs and skips the remaining
				// saves and deletions.
				for( int n = layers.Count; n < 100; n++ )
				{
					string fileName = Path.Combine( directory, string.Format( global::StringDecoder.DecodeBase64( "TQBhAHMAawB7ADAAfQAuAHAAbgBnAA==" ), n ) );
					if( File.Exists( fileName ) )
						File.Delete( fileName );
				}
			}
			catch( Exception ex )
			{
				Log.Error( "", ex.Message );
			}
		}
	}
}
