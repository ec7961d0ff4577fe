/*
 * Checks heightmap terrain: loading, height lookup, ray picking, height edits and how they reach
 * vertex buffers, normals and collision, culling of cells, and mask layers. TerrainRun loads
 * either the demo map or a one-object map written to a temporary folder. Frames renders two frames
 * before returning the single terrain, so its cells are built before a test reads them. Private
 * HeightmapTerrain methods are reached by reflection through Call. On the demo terrain each cell
 * has 16 x 16 quads and 17 vertices per row, the layout behind every vertex index used below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Tests.MapSystem;
using Xunit;

namespace Tests.Terrain
{
	/// <summary>
	/// A map loaded as GameApp loads it (the demo map, or one written to a temporary data folder),
	/// with its terrain once the terrain's data is read and its cells are up to date (two frames).
	/// </summary>
	class TerrainRun : IDisposable
	{
		/// <summary>
		/// Directory is null when the demo map is used, and then Dispose deletes nothing.
		/// </summary>
		public readonly string Directory;
		MapRun run;

		/// <summary>
		/// A non-null terrain string becomes the body of a HeightmapTerrain block, the only object
		/// in Maps/T/Map.map.
		/// </summary>
		public TerrainRun( string terrain = null )
		{
			if( terrain != null )
			{
				Directory = Path.Combine( Path.GetTempPath(), "terrain_" + Guid.NewGuid().ToString( "N" ) );
				System.IO.Directory.CreateDirectory( Path.Combine( Directory, "Maps/T" ) );
				File.WriteAllText( Path.Combine( Directory, "Maps/T/Map.map" ), "HeightmapTerrain\n{\n" + terrain + "}\n" );
			}
			run = new MapRun( Directory, terrain != null ? "Maps/T/Map.map" : "Maps/Demo/Map.map" );
		}

		/// <summary>
		/// Single throws unless the map holds exactly one HeightmapTerrain.
		/// </summary>
		public static HeightmapTerrain Frames()
		{
			RendererWorld.Instance._RenderOneFrame( 1 );
			RendererWorld.Instance._RenderOneFrame( 1 );
			return Map.Instance.objects.OfType<HeightmapTerrain>().Single();
		}

		public void Dispose()
		{
			// The map is unloaded before its folder is deleted.
			run.Dispose();
			if( Directory != null )
				System.IO.Directory.Delete( Directory, true );
		}

		/// <summary>The cell's vertex positions and normals, read from its vertex buffer.</summary>
		public static List<Vec3> Vertices( HeightmapTerrain.Cell cell, bool normals = false )
		{
			List<Vec3> positions = null, normalList = null;
			// GetSomeGeometry fills both lists, and the caller's flag picks which one is returned.
			cell.CellObject.VertexData.GetSomeGeometry( ref positions, ref normalList );
			return normals ? normalList : positions;
		}

		public static void Call( HeightmapTerrain terrain, string method, params object[] args )
		{
			// The method is looked up by name and by the exact runtime types of the arguments.
			// Every argument must therefore be non-null and match its parameter type exactly.
			typeof( HeightmapTerrain ).GetMethod( method, BindingFlags.Instance | BindingFlags.NonPublic, null,
				args.Select( arg => arg.GetType() ).ToArray(), null ).Invoke( terrain, args );
		}
	}

	[Collection( "VirtualFileSystem" )]
	public class TerrainTests
	{
		// The demo terrain: 64 x 64 samples 1 apart from (-72, -32), heights 0 to 4 above z = 0.
		static float FileHeight( int x, int y )
		{
			// Rows in the file run from north to south, so sample y sits in row 63 - y. For (20,
			// 30) that is byte offset (33 * 64 + 20) * 2 = 4264. A raw value of 65535 maps to
			// height 4.
			byte[] data = File.ReadAllBytes( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data/Maps/Demo/Heightmap.raw" ) );
			return BitConverter.ToUInt16( data, ( ( 63 - y ) * 64 + x ) * 2 ) * 4 / 65535f;
		}

		[Fact]
		public void ShippedTerrainTakesTheHeightFileAndSplitsEachQuadAlongItsDiagonal()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				// 64 samples per side give 4 x 4 cells of 16 quads each.
				Assert.Equal( 16, terrain.cells.Sum( row => row.Length ) );
				Assert.Equal( FileHeight( 20, 30 ), terrain.GetHeight( new Vec2i( 20, 30 ) ), 4 );
				float h00 = FileHeight( 20, 30 ), h10 = FileHeight( 21, 30 ), h01 = FileHeight( 20, 31 ), h11 = FileHeight( 21, 31 );
				// If the quad were planar, both triangles would give the same height and the test
				// could not tell which triangle is used.
				Assert.NotEqual( h00 + h11, h10 + h01, 3 );
				// Below the diagonal the triangle (x, y), (x + 1, y), (x + 1, y + 1); above it the other.
				Assert.Equal( h00 + .7f * ( h10 - h00 ) + .2f * ( h11 - h10 ), terrain.GetHeight( new Vec2( -51.3f, -1.8f ) ), 3 );
				// Here the offsets swap to 0.2 along x and 0.7 along y, so the point falls in the
				// upper triangle, which runs through h01.
				Assert.Equal( h00 + .7f * ( h01 - h00 ) + .2f * ( h11 - h01 ), terrain.GetHeight( new Vec2( -51.8f, -1.3f ) ), 3 );
			}
		}

		[Fact]
		public void RayFromAboveHitsTheTerrainAtItsHeight()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				Vec3 pos;
				// The ray starts at z = 50 and its direction of length 100 reaches z = -50, so it
				// crosses every height from 0 to 4.
				Assert.True( terrain.GetPositionByRay( new Ray( new Vec3( -51.3f, -1.8f, 50 ), new Vec3( 0, 0, -100 ) ), out pos ) );
				Assert.Equal( terrain.GetHeight( new Vec2( -51.3f, -1.8f ) ), pos.Z, 3 );
				Assert.Equal( -51.3f, pos.X, 3 );
				// The terrain spans x from -72 to -72 + 63 = -9, so a ray at x = 0 misses it.
				Assert.False( terrain.GetPositionByRay( new Ray( new Vec3( 0, 0, 50 ), new Vec3( 0, 0, -100 ) ), out pos ) );
			}
		}

		[Fact]
		public void SetHeightCoefficientAndUpdateChangeTheHeightAndTheVertexBuffer()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				HeightmapTerrain.Cell cell = terrain.cells[ 1 ][ 1 ];
				List<Vec3> before = TerrainRun.Vertices( cell );
				// A coefficient of 1 gives the top height, 4.
				terrain.SetHeightCoefficient( new Vec2i( 20, 30 ), 1 );
				// The rectangle covers only the sample (20, 30).
				terrain.UpdateVerticesGeometryBuffers( new Recti( 20, 30, 20, 30 ), true, true );
				Assert.Equal( 4, terrain.GetHeight( new Vec2i( 20, 30 ) ), 4 );
				List<Vec3> after = TerrainRun.Vertices( cell );
				// Cell [1][1] starts at sample (16, 16) and has 17 vertices per row, so sample
				// (20, 30) is vertex 14 * 17 + 4 = 242.
				int vertex = ( 30 - 16 ) * 17 + 20 - 16;
				// The expected world position is x = -72 + 20 = -52, y = -32 + 30 = -2, z = 4.
				Assert.True( ( after[ vertex ] - new Vec3( -52, -2, 4 ) ).Length() < .001f );
				// Exactly one vertex may differ, so every other vertex must be unchanged.
				Assert.Equal( before.Count - 1, before.Where( ( v, n ) => v == after[ n ] ).Count() );
			}
		}

		// S7: the LOD0 vertices are written when asked, and only then.
		[Fact]
		public void UpdateWritesTheLod0VerticesOnlyWhenAsked()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				HeightmapTerrain.Cell cell = terrain.cells[ 1 ][ 1 ];
				List<Vec3> before = TerrainRun.Vertices( cell );
				// The level-1 error is taken now so the test can see that the next call recomputes
				// it.
				float error = cell.Levels[ 1 ].error;
				// heightmap stores rows north first, like the file, so row 63 - 30 is y = 30. A
				// value of 65535 gives height 4.
				terrain.heightmap[ 63 - 30 ][ 20 ] = 65535;
				// With the second argument false the LOD0 vertices stay as they were, but the
				// level error is still recomputed. The following call, with the second argument
				// true, writes the vertices.
				terrain.UpdateVerticesGeometryBuffers( new Recti( 20, 30, 20, 30 ), false, true );
				Assert.Equal( before, TerrainRun.Vertices( cell ) );
				Assert.NotEqual( error, cell.Levels[ 1 ].error );
				terrain.UpdateVerticesGeometryBuffers( new Recti( 20, 30, 20, 30 ), true, false );
				Assert.Equal( 4, TerrainRun.Vertices( cell )[ ( 30 - 16 ) * 17 + 20 - 16 ].Z, 4 );
			}
		}

		// S17: a height set on a made terrain gives the vertices beside it new normals at once.
		[Fact]
		public void SetHeightCoefficientGivesTheNeighboursNewNormals()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				HeightmapTerrain.Cell cell = terrain.cells[ 1 ][ 1 ];
				// This is the vertex of sample (21, 30), east of the edited sample: 14 * 17 + 5 =
				// 243.
				int beside = ( 30 - 16 ) * 17 + 21 - 16;
				Vec3 normal = TerrainRun.Vertices( cell, true )[ beside ];
				// No buffer update is called after this, so SetHeightCoefficient itself has to
				// refresh the neighbour's normal.
				terrain.SetHeightCoefficient( new Vec2i( 20, 30 ), 1 );
				Vec3 changed = TerrainRun.Vertices( cell, true )[ beside ];
				Assert.True( ( changed - normal ).Length() > .05f );
			}
		}

		[Fact]
		public void UpdateCollisionGivesTheHeightFieldOrTheTileShapesTheNewHeights()
		{
			// The test runs once with a height-field collision shape and once with per-tile mesh
			// shapes.
			foreach( bool heightFields in new bool[] { true, false } )
			{
				PhysicsWorld.Instance.scene.HeightFieldShapes = heightFields;
				try
				{
					using( new TerrainRun() )
					{
						HeightmapTerrain terrain = TerrainRun.Frames();
						terrain.heightmap[ 63 - 30 ][ 20 ] = 65535;
						terrain.UpdateCollision( new Recti( 20, 30, 20, 30 ) );
						Physics.Body body = terrain.collisionBody;
						// The body sits at the terrain's south-west corner, so shape coordinates
						// are local and sample (20, 30) lies at (20, 30).
						Assert.Equal( new Vec3( -72, -32, 0 ), body.Position );
						if( heightFields )
							Assert.Equal( 4, Assert.IsType<Physics.HeightFieldShape>( Assert.Single( body.Shapes ) ).Heights[ 30 * 64 + 20 ], 4 );
						else
						{
							// 4 x 4 tiles of 16 quads; the sample is in tile (1, 1) from sample (16, 16).
							Assert.Equal( 16, body.Shapes.Count );
							// A tile is picked out by its first vertex, which lies at local (16,
							// 16) for tile (1, 1).
							Physics.MeshShape tile = (Physics.MeshShape)body.Shapes.Single( shape => ( (Physics.MeshShape)shape ).Vertices[ 0 ].ToVec2() == new Vec2( 16, 16 ) );
							Assert.True( ( tile.Vertices[ ( 30 - 16 ) * 17 + 20 - 16 ] - new Vec3( 20, 30, 4 ) ).Length() < .001f );
						}
					}
				}
				finally
				{
					// HeightFieldShapes is shared world state, so it is set back to true even when
					// an assertion fails.
					PhysicsWorld.Instance.scene.HeightFieldShapes = true;
				}
			}
			// Once every run is disposed, no bodies are left in the physics scene.
			Assert.Empty( PhysicsWorld.Instance.scene.Bodies );
		}

		// From the south of the terrain looking north the southern row of cells is behind the
		// camera; looking south the northern row is.
		[Fact]
		public void CellsAreQueuedOnlyWhenTheCameraSeesThem()
		{
			using( new TerrainRun() )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				List<HeightmapTerrain.Cell> cells = terrain.cells.SelectMany( row => row ).ToList();
				HashSet<HeightmapTerrain.Cell> queued = new HashSet<HeightmapTerrain.Cell>();
				StaticMeshObject.AddToRenderQueueDelegate handler = delegate( StaticMeshObject sender, Camera camera, ref bool allowRender )
				{
					// Each CellObject carries its cell in UserData, which maps the queued object
					// back to that cell.
					queued.Add( (HeightmapTerrain.Cell)sender.UserData );
				};
				cells.ForEach( cell => cell.CellObject.AddToRenderQueue += handler );
				Camera defaultCamera = RendererWorld.Instance.DefaultCamera;
				// Cell rows cover y from -32 to -16, -16 to 0, 0 to 16 and 16 to 31, so y = -10
				// lies in row 1. Looking along +y, row 3 is ahead and row 0 behind, and the other
				// way round looking along -y.
				defaultCamera.Position = new Vec3( -40, -10, 5 );
				foreach( float direction in new float[] { 1, -1 } )
				{
					queued.Clear();
					defaultCamera.Direction = new Vec3( 0, direction, 0 );
					RendererWorld.Instance._RenderOneFrame( 1 );
					int ahead = direction > 0 ? 3 : 0, behind = 3 - ahead;
					Assert.Contains( queued, cell => cell.index.Y == ahead );
					Assert.DoesNotContain( queued, cell => cell.index.Y == behind );
				}
			}
		}

		/// <summary>
		/// 32 samples over 32 units give 2 x 2 cells. Of the three layers, the save test counts
		/// mask files only for the last two.
		/// </summary>
		const string maskedTerrain = "heightmapSize = 32\nmaskSize = 64\nhorizontalSize = 32\nheightRange = 2\nscale = \"32 32 4\"\n" +
			"layer\n{\nname = Base\n}\nlayer\n{\nname = Grass\n}\nlayer\n{\nname = Rock\n}\n";

		[Fact]
		public void MissingMaskFileLogsAnErrorAndTheTerrainStillLoads()
		{
			using( new TerrainRun( maskedTerrain ) )
			{
				HeightmapTerrain terrain = null;
				// Only the map file is in the folder, so the masks are missing and an error is
				// logged. The terrain still loads its four cells and is flat at height 0.
				Assert.Contains( "Error", MapRun.Capture( () => terrain = TerrainRun.Frames() ) );
				Assert.Equal( 4, terrain.cells.Sum( row => row.Length ) );
				Assert.Equal( 0, terrain.GetHeight( new Vec2( 3, 3 ) ) );
			}
		}

		// S5: each layer's mask has a file of its own in the map's directory; a layer removed
		// leaves no file behind.
		[Fact]
		public void MasksSaveIntoTheMapsDirectoryAndLoadBackEqual()
		{
			using( TerrainRun run = new TerrainRun( maskedTerrain ) )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				for( int layer = 1; layer < 3; layer++ )
				{
					// Layers 1 and 2 get 64 x 64 masks filled with x * y * layer, truncated to a
					// byte, so the values differ between layers.
					terrain.layers[ layer ].maskData = new byte[ 64 ][];
					for( int y = 0; y < 64; y++ )
						terrain.layers[ layer ].maskData[ y ] = Enumerable.Range( 0, 64 ).Select( x => (byte)( x * y * layer ) ).ToArray();
				}
				string masks = Path.Combine( run.Directory, "Maps/T/Masks" );
				// The test creates the Masks folder itself before saveMasks writes into it.
				System.IO.Directory.CreateDirectory( masks );
				TerrainRun.Call( terrain, "saveMasks" );
				Assert.Equal( 2, System.IO.Directory.GetFiles( masks ).Length );

				// Reloading reads the masks just written, and no error is logged now that their
				// files exist.
				Assert.True( MapSystemWorld.MapLoad( "Maps/T/Map.map" ) );
				HeightmapTerrain loaded = null;
				Assert.DoesNotContain( "Error", MapRun.Capture( () => loaded = TerrainRun.Frames() ) );
				for( int layer = 1; layer < 3; layer++ )
					Assert.Equal( terrain.layers[ layer ].maskData, loaded.layers[ layer ].maskData );

				// After layer 2 is removed, saving again leaves a single file, so the removed
				// layer's file is deleted.
				loaded.layers.RemoveAt( 2 );
				TerrainRun.Call( loaded, "saveMasks" );
				Assert.Single( System.IO.Directory.GetFiles( masks ) );
			}
		}

		// S14: the mask area is walked by cells (2 x 2 here), not by mask texels (64 x 64); only the
		// north-east cell, under the masked corner, gets a tile.
		[Fact]
		public void MaskAreaRemakesTheTilesOfTheCellsUnderIt()
		{
			using( new TerrainRun( maskedTerrain ) )
			{
				HeightmapTerrain terrain = TerrainRun.Frames();
				byte[][] mask = terrain.layers[ 1 ].maskData;
				// Sets four texels near the last column of the first four mask rows, all inside
				// one cell's part of the mask.
				for( int y = 0; y < 4; y++ )
					mask[ y ][ 63 - y ] = 255;
				// The area passed covers the whole mask, from 0 to 63.
				TerrainRun.Call( terrain, "rebuildMaskTiles", Vec2i.Zero, new Vec2i( 63, 63 ) );
				HeightmapTerrain.Cell[] cells = terrain.cells.SelectMany( row => row ).ToArray();
				// The cells are in row order. Only the last one, under the set texels, gets a
				// tile, and that tile is for layer 1.
				Assert.Equal( new int[] { 0, 0, 0, 1 }, cells.Select( cell => cell.Tiles.Count ).ToArray() );
				Assert.Equal( 1, cells[ 3 ].Tiles[ 0 ].layer );
			}
		}
	}
}
