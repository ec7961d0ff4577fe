/*
 * Loads the demo map from the program's Data folder into a live renderer and checks what the map
 * system builds from it. This covers objects and the camera, zones linked by portals, the octree
 * of cells, per-frame visibility, create-object lists and the splitting of meshes into cells.
 * MapRun owns setup and teardown for one test and offers helpers that find objects by name,
 * capture console output and record which crate meshes a frame queues. Tests that need the
 * renderer run inside a using block, so the map, renderer and file system are taken down even when
 * an assertion fails. A last class starts the full GameApp over the same data and moves its camera
 * from frame callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Engine;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Game;
using Xunit;

namespace Tests.MapSystem
{
	/// <summary>
	/// The renderer over the program's Data folder with the demo map loaded as GameApp loads it;
	/// both are taken down on Dispose.
	/// </summary>
	class MapRun : IDisposable
	{
		/// <summary>
		/// A null directory means the program's Data folder; a null map skips loading, for tests
		/// that load maps themselves.
		/// </summary>
		public MapRun( string directory = null, string map = "Maps/Demo/Map.map" )
		{
			VirtualFileSystem.Init( directory ?? Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" ) );
			// If the renderer does not start, the constructor throws and the test ends before any
			// map is loaded.
			if( !RendererWorld._Init( "", false, default( RenderSystem.MaxPixelShaders ), default( RenderSystem.MaxVertexShaders ) ) )
				throw new Exception( "The renderer did not start." );
			if( map != null )
				Assert.True( MapSystemWorld.MapLoad( map ) );
		}

		public void Dispose()
		{
			// Teardown runs in the reverse order of setup: map, renderer, file system.
			MapSystemWorld.MapDestroy();
			RendererWorld._Shutdown();
			VirtualFileSystem.Shutdown();
		}

		public static MapObject Find( string name )
		{
			// First throws InvalidOperationException when no object has the name, which fails the
			// test at once.
			return Map.Instance.objects.First( obj => obj.Name == name );
		}

		public static MeshObject Mesh( string name )
		{
			// Expects the first attached object to be a mesh; any other type throws
			// InvalidCastException.
			return ( (MapObjectAttachedMesh)Find( name ).attachedObjects[ 0 ] ).MeshObject;
		}

		/// <summary>The crates whose meshes a frame seen from the eye in the direction queues.</summary>
		public static string Queued( Vec3 eye, Vec3 direction )
		{
			// Points the default camera, renders one frame and returns, sorted and joined by
			// spaces, the crates whose meshes raised AddToRenderQueue, for example "CrateA
			// CrateOutdoors".
			Camera camera = RendererWorld.Instance.DefaultCamera;
			camera.Position = eye;
			camera.Direction = direction;
			SortedSet<string> queued = new SortedSet<string>();
			string[] crates = { "CrateA", "CrateB1", "CrateB2", "CrateOutdoors" };
			// The handler only records and leaves allowRender untouched, so the frame draws as
			// usual.
			MovableObject.AddToRenderQueueDelegate handler = delegate( MovableObject sender, Camera c, bool onlyShadowCasters, ref bool allowRender )
			{
				// Maps the sender back to its crate name; the SortedSet drops repeats and fixes
				// the order.
				queued.Add( crates.First( name => Mesh( name ) == sender ) );
			};
			foreach( string name in crates )
				Mesh( name ).AddToRenderQueue += handler;
			RendererWorld.Instance._RenderOneFrame( 1 );
			// The handler is removed again, so later frames in the test are not recorded.
			foreach( string name in crates )
				Mesh( name ).AddToRenderQueue -= handler;
			return string.Join( " ", queued );
		}

		/// <summary>
		/// Redirects Console.Out while the action runs and returns what was printed; the old writer
		/// is restored even if the action throws.
		/// </summary>
		public static string Capture( Action action )
		{
			TextWriter output = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut( writer );
			try
			{
				action();
			}
			finally
			{
				Console.SetOut( output );
			}
			return writer.ToString();
		}
	}

	[Collection( "VirtualFileSystem" )]
	public class MapTests
	{
		[Fact]
		public void MapLoadsWithItsFieldsAndObjectsAndASecondMapIsFatal()
		{
			using( new MapRun() )
			{
				Map map = Map.Instance;
				// The node size of 4 is the cell size that the octree and splitter checks below
				// depend on.
				Assert.Equal( new Vec3( 4, 4, 4 ), map.NodeSize );
				Assert.Equal( "Maps/Demo", map.GetVirtualFileDirectory() );
				Assert.True( Directory.Exists( map.GetRealFileDirectory() ) );
				Assert.Equal( 12, map.objects.Count );
				Portal westDoor = (Portal)MapRun.Find( "WestDoor" );
				Assert.True( westDoor.Outdoor );
				Assert.Equal( new Vec3( -4.95f, 0, 1.5f ), westDoor.Position );
				Assert.IsType<PortalType>( westDoor.Type );
				Assert.Single( ( (MapGeneralObject)MapRun.Find( "CrateA" ) ).CreateObjects );
				Camera camera = RendererWorld.Instance.DefaultCamera;
				// Fov is compared to three decimal places.
				Assert.Equal( 60, (float)camera.Fov, 3 );
				Assert.Equal( new Vec3( 0, 0, 1.5f ), camera.Position );
				Assert.True( ( camera.Direction - new Vec3( 1, 0, 0 ) ).Length() < .001f );

				Map second = null;
				Assert.Contains( "Fatal", MapRun.Capture( () => second = new Map() ) );
				Assert.Same( second, Map.Instance );
				// The first map's objects go with the renderer.
				second.SetDeleted();
			}
		}

		[Fact]
		public void MissingOrMalformedMapLogsAnErrorAndFails()
		{
			string directory = Path.Combine( Path.GetTempPath(), "map_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( directory );
			// Each file breaks one rule. Open.map leaves a block open, Class.map names a Tree
			// class, Value.map gives a position only two numbers, and Create.map lists a Tree
			// under createObjects; Missing.map does not exist at all.
			File.WriteAllText( Path.Combine( directory, "Open.map" ), "Zone\n{\n" );
			File.WriteAllText( Path.Combine( directory, "Class.map" ), "Tree\n{\n}\n" );
			File.WriteAllText( Path.Combine( directory, "Value.map" ), "Zone\n{\n\tposition = \"1 2\"\n}\n" );
			File.WriteAllText( Path.Combine( directory, "Create.map" ), "MapGeneralObject\n{\n\tcreateObjects\n\t{\n\t\tTree\n\t\t{\n\t\t}\n\t}\n}\n" );
			try
			{
				using( new MapRun( directory, null ) )
				{
					// Every failed load must print an Error line and leave no map instance, so
					// each file starts from the same empty state.
					foreach( string name in new string[] { "Missing.map", "Open.map", "Class.map", "Value.map", "Create.map" } )
					{
						bool loaded = true;
						Assert.Contains( "Error", MapRun.Capture( () => loaded = MapSystemWorld.MapLoad( name ) ) );
						Assert.False( loaded, name );
						Assert.Null( Map.Instance );
					}
				}
			}
			finally
			{
				Directory.Delete( directory, true );
			}
		}

		// Zone A holds the camera; crate B1 is seen through the doorway, B2 lies beside its view,
		// the outdoor crate is seen through the west door, and the pillar hides the doorway (and
		// B2 behind it) from the north-west corner of zone A.
		[Fact]
		public void EachFrameQueuesWhatTheCameraSeesThroughPortalsAndPastOccluders()
		{
			using( new MapRun() )
			{
				// Looking east from zone A's centre, only B1, seen through the doorway, is queued.
				Assert.Equal( "CrateB1", MapRun.Queued( new Vec3( 0, 0, 1.5f ), new Vec3( 1, 0, 0 ) ) );
				// Batch counts from two different views must differ, which shows the statistics
				// follow each frame.
				int batchesEast = RendererWorld.Instance.GetStatistics().BatchCount;
				Assert.Equal( "CrateA CrateOutdoors", MapRun.Queued( new Vec3( 1, 0, 1.5f ), new Vec3( -1, 0, 0 ) ) );
				Assert.NotEqual( batchesEast, RendererWorld.Instance.GetStatistics().BatchCount );

				Vec3 corner = new Vec3( -4, 4, 1.5f );
				// From the corner, (5, 0, 1.5) - (-4, 4, 1.5) gives the level direction (9, -4,
				// 0).
				Assert.Equal( "CrateA", MapRun.Queued( corner, new Vec3( 5, 0, 1.5f ) - corner ) );
				( (Occluder)MapRun.Find( "Pillar" ) ).Active = false;
				Assert.Equal( "CrateA CrateB2", MapRun.Queued( corner, new Vec3( 5, 0, 1.5f ) - corner ) );

				// From zone B the doorway shows zone A and, through its west door, the outdoors;
				// outside all zones the frustum alone decides.
				Assert.Equal( "CrateA CrateB1 CrateOutdoors", MapRun.Queued( new Vec3( 14, 0, 1.5f ), new Vec3( -1, 0, 0 ) ) );
				Assert.Equal( "CrateA CrateB1 CrateB2 CrateOutdoors", MapRun.Queued( new Vec3( -30, 0, 1.5f ), new Vec3( 1, 0, 0 ) ) );
			}
		}

		[Fact]
		public void OctreeFindsNodesByBoundsFrustumAndConvexVolume()
		{
			using( new MapRun() )
			{
				Map map = Map.Instance;
				Bounds cells = map.MapBounds;
				// Each extent of the map bounds must be a whole number of 4-unit cells, checked as
				// a zero remainder on each axis.
				Assert.Equal( Vec3.Zero, new Vec3( ( cells.Maximum.X - cells.Minimum.X ) % 4, ( cells.Maximum.Y - cells.Minimum.Y ) % 4,
					( cells.Maximum.Z - cells.Minimum.Z ) % 4 ) );

				List<string> found = new List<string>();
				// The box from (10, -1, 0) to (12, 1, 1) catches crate B1, zone B's floor and zone
				// B itself, sorted by name.
				map.GetObjects( new Bounds( new Vec3( 10, -1, 0 ), new Vec3( 12, 1, 1 ) ), obj => found.Add( obj.Name ) );
				found.Sort();
				Assert.Equal( "CrateB1 FloorB ZoneB", string.Join( " ", found ) );

				Map.ROctreeNode root = (Map.ROctreeNode)map.RootNode;
				RendererWorld.Instance._RenderOneFrame( 1 );
				SceneNode crateB1 = MapRun.Mesh( "CrateB1" ).ParentSceneNode;
				SceneNode outdoors = MapRun.Mesh( "CrateOutdoors" ).ParentSceneNode;
				// _MapData holds the list of octree leaves the node sits in; the first one is
				// checked.
				Map.ROctreeNode leaf = ( (List<Map.ROctreeNode>)outdoors._MapData )[ 0 ];
				Vec3i index = leaf.IndexBounds.Minimum;
				// Tree is indexed by Z, then Y, then X, using the leaf's minimum cell index.
				Assert.Same( leaf, map.Tree[ index.Z ][ index.Y ][ index.X ] );
				Assert.Same( leaf, root.FindNodeByBounds( leaf.IndexBounds ) );
				// A leaf at index (i, j, k) starts at MapBounds.Minimum + (4i, 4j, 4k) with node
				// size 4.
				Assert.Equal( map.MapBounds.Minimum + index.ToVec3() * map.NodeSize, leaf.WorldBounds.Minimum );
				Frustum frustum = new Frustum( new Vec3( 0, 0, 1.5f ), Mat3.Identity, .1f, 100, 10, 10 );
				List<SceneNode> nodes = new List<SceneNode>();
				root.VisitInsideFrustum( ref frustum, true, ( node, inside ) => nodes.AddRange( node.SceneNodes ) );
				Assert.Contains( crateB1, nodes );
				// This frustum, at zone A's eye along the identity axes, takes B1 but not the
				// outdoor crate.
				Assert.DoesNotContain( outdoors, nodes );

				// The volume x <= -8.
				nodes.Clear();
				// The single plane keeps the outdoor crate's nodes and drops B1's.
				root.VisitInsideConvex( new Plane[] { new Plane( new Vec3( -1, 0, 0 ), 8 ) }, true, node => nodes.AddRange( node.SceneNodes ) );
				Assert.Contains( outdoors, nodes );
				Assert.DoesNotContain( crateB1, nodes );

				StaticMeshObject hit = null;
				// A ray from (11, 0, 5) running 10 units down ends at z = -5, so it crosses floor
				// level under x = 11; the callback keeps the mesh it is given.
				Assert.True( map.GetStaticMeshObjectsByRay( new Ray( new Vec3( 11, 0, 5 ), new Vec3( 0, 0, -10 ) ),
					( staticMeshObject, distance ) => { hit = staticMeshObject; return true; } ) );
				// The hit must span x = 11 and have its top below 0.02, which makes it a
				// floor-level mesh.
				Assert.True( hit.Bounds.Minimum.X <= 11 && hit.Bounds.Maximum.X >= 11 && hit.Bounds.Maximum.Z < .02f );
			}
		}

		[Fact]
		public void PortalsLinkTheirZonesAndDrawTheirDebugGeometry()
		{
			using( new MapRun() )
			{
				Portal doorway = (Portal)MapRun.Find( "Doorway" ), westDoor = (Portal)MapRun.Find( "WestDoor" );
				MapObject zoneA = MapRun.Find( "ZoneA" ), zoneB = MapRun.Find( "ZoneB" );
				// The order of the zones within a portal is not fixed, so both sides are sorted by
				// name before comparing.
				Assert.Equal( new MapObject[] { zoneA, zoneB }, new MapObject[] { doorway.Zone1, doorway.Zone2 }.OrderBy( z => z.Name ) );
				Assert.Same( zoneA, westDoor.Zone1 );
				// A portal to the outside links only one zone.
				Assert.Null( westDoor.Zone2 );

				Camera camera = RendererWorld.Instance.DefaultCamera;
				List<DebugGeometry.Item> items = DebugGeometry.Instance.items;
				// While DrawZonesPortalsOccluders is off, the portal adds no debug items.
				doorway.OnDebugRender( camera );
				Assert.Empty( items );
				Map.Instance.DrawZonesPortalsOccluders = true;
				westDoor.OnDebugRender( camera );
				Assert.Contains( items, item => item.type == DebugGeometry.ItemType.Box );
				Assert.Contains( items, item => item.type == DebugGeometry.ItemType.Triangles );
				Assert.Equal( 4, items.Count( item => item.type == DebugGeometry.ItemType.Arrow ) );

				// Moved into zone B alone, the doorway links no zone and is drawn crossed out.
				doorway.Position = new Vec3( 10, 0, 1.5f );
				// Rendering a frame re-links the portals after the move, which leaves zone A with
				// only the west door.
				RendererWorld.Instance._RenderOneFrame( 1 );
				Assert.False( doorway.IsValid() );
				Assert.Same( westDoor, Assert.Single( ( (Zone)zoneA ).portals ) );
				doorway.OnDebugRender( camera );
				// The two red lines form the cross; the shared list still holds the west door's
				// items from above.
				Assert.Equal( 2, items.Count( item => item.type == DebugGeometry.ItemType.Line && item.color == new ColorValue( 1, 0, 0 ) ) );
			}
		}

		[Fact]
		public void CreateObjectListLoadsSavesAndCreatesItsMeshAndParticle()
		{
			using( new MapRun() )
			{
				// CrateA's createObjects block is read straight from the map file, so load and
				// save can be compared with the text.
				TextBlock block = TextBlockUtils.LoadFromVirtualFile( "Maps/Demo/Map.map" ).Childs.Single(
					child => child.GetAttribute( "name" ) == "CrateA" ).FindChild( "createObjects" );
				MapObjectCreateObjectCollection collection = new MapObjectCreateObjectCollection();
				Assert.True( collection.Load( block ) );
				TextBlock saved = new TextBlock();
				Assert.True( collection.Save( saved ) );
				// The same dump after Load and then Save means no value was added, dropped or
				// renamed.
				Assert.Equal( block.DumpToString(), saved.DumpToString() );

				MapObjectCreateParticle particle = (MapObjectCreateParticle)collection.Single();
				Assert.Equal( "Smoke", particle.ParticleName );
				Assert.Equal( 30, particle.LifeTime );

				// A mesh item (its block name is hidden, so the shipped map holds none) creates its
				// mesh attached above the crate, beside the crate's own mesh.
				MapObject crate = MapRun.Find( "CrateA" );
				MapObjectCreateMesh mesh = new MapObjectCreateMesh();
				mesh.MeshName = "Models/Box.mesh";
				mesh.Position = new Vec3( 0, 0, 1 );
				mesh.Scale = new Vec3( .5f, .5f, .5f );
				mesh.AttachToOwner = true;
				MapObjectCreateObjectCollection meshes = new MapObjectCreateObjectCollection();
				meshes.Add( mesh );
				meshes.CreateObjects( crate );
				// Index 1 is used because the crate's own mesh stays at 0 and the created mesh
				// follows it.
				MapObjectAttachedMesh created = (MapObjectAttachedMesh)crate.attachedObjects[ 1 ];
				Assert.Equal( new Vec3( -2, 2, 1.5f ), created.SceneNode.Position );
				Assert.Equal( new Vec3( .5f, .5f, .5f ), created.SceneNode.Scale );

				// The smoke was created free above the crate when the map loaded, for its life time.
				ParticleSystem smoke = SceneManager.Instance.MovableObjects.OfType<ParticleSystem>().Single();
				Assert.Equal( new Vec3( -2, 2, 2 ), smoke.ParentSceneNode.Position );
				// With a life time of 30, the smoke outlives frames stepped by 1 and 20 and is
				// gone after one stepped by 32.
				RendererWorld.Instance._RenderOneFrame( 1 );
				RendererWorld.Instance._RenderOneFrame( 20 );
				Assert.Contains( smoke, SceneManager.Instance.MovableObjects );
				RendererWorld.Instance._RenderOneFrame( 32 );
				Assert.DoesNotContain( smoke, SceneManager.Instance.MovableObjects );
			}
		}

		// S1-S4: each value has its own key, the particle item a block name, an absent
		// ownerRotation loads as false, and forced sub-mesh materials survive a save and load.
		[Fact]
		public void EveryCreateObjectValueKeepsItsOwnKey()
		{
			// This test runs without a map or renderer, so only Save and Load are used.
			MapObjectCreateObjectCollection collection = new MapObjectCreateObjectCollection();
			MapObjectCreateMesh mesh = new MapObjectCreateMesh();
			mesh.MeshName = "Models/Box.mesh";
			mesh.UseOwnerScale = false;
			mesh.Alias = "lid";
			mesh.Group = 1;
			mesh.Position = new Vec3( 1, 2, 3 );
			mesh.Rotation = new Quat( 0, 0, 1, 0 );
			mesh.Scale = new Vec3( 2, 2, 2 );
			mesh.LifeTime = 5;
			MapObjectTypeAttachedMesh.ForceSubMeshMaterial material = new MapObjectTypeAttachedMesh.ForceSubMeshMaterial();
			material.SubMeshIndex = 1;
			material.MaterialName = "Floor";
			mesh.ForceSubMeshMaterials.Add( material );
			collection.Add( mesh );
			MapObjectCreateParticle particle = new MapObjectCreateParticle();
			particle.ParticleName = "Smoke";
			collection.Add( particle );
			TextBlock block = new TextBlock();
			// Save writes both items into one block, and Load must rebuild them with the same
			// order and types.
			Assert.True( collection.Save( block ) );

			MapObjectCreateObjectCollection loaded = new MapObjectCreateObjectCollection();
			Assert.True( loaded.Load( block ) );
			MapObjectCreateMesh mesh2 = (MapObjectCreateMesh)loaded[ 0 ];
			// Comparing one array checks every value at once, so a value saved under another
			// value's key shows as a mismatch.
			Assert.Equal( new object[] { "Models/Box.mesh", false, "lid", 1, new Vec3( 1, 2, 3 ), new Quat( 0, 0, 1, 0 ), new Vec3( 2, 2, 2 ), 5f },
				new object[] { mesh2.MeshName, mesh2.UseOwnerScale, mesh2.Alias, mesh2.Group, mesh2.Position, mesh2.Rotation, mesh2.Scale, mesh2.LifeTime } );
			Assert.Equal( "1: Floor", Assert.Single( mesh2.ForceSubMeshMaterials ).ToString() );
			MapObjectCreateParticle particle2 = (MapObjectCreateParticle)loaded[ 1 ];
			Assert.Equal( "Smoke", particle2.ParticleName );
			Assert.False( particle2.OwnerRotation );
		}

		// S10: the rotation's default is the identity that the field starts with.
		[Fact]
		public void RotationDefaultIsTheIdentity()
		{
			PropertyDescriptor rotation = TypeDescriptor.GetProperties( typeof( MapObjectCreateMesh ) )[ "Rotation" ];
			Assert.Equal( Quat.Identity, ( (DefaultValueAttribute)rotation.Attributes[ typeof( DefaultValueAttribute ) ] ).Value );
			// TypeDescriptor treats a value equal to its DefaultValue as not needing
			// serialisation, so a new item saves no rotation.
			Assert.False( rotation.ShouldSerializeValue( new MapObjectCreateMesh() ) );
		}

		// S9: the outline takes the colour it is given.
		[Fact]
		public void PortalContainerOutlineTakesItsColour()
		{
			using( new MapRun() )
			{
				PortalContainer container = new PortalContainer();
				container.points.AddRange( new Vec3[] { Vec3.Zero, Vec3.XAxis, Vec3.YAxis } );
				// The private method is invoked by reflection with a red colour.
				typeof( Map ).GetMethod( "DrawPortalContainerOutline", System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.NonPublic ).Invoke( Map.Instance, new object[] { container, new ColorValue( 1, 0, 0 ) } );
				// Three points must give three red items, as many as the outline has points.
				Assert.Equal( 3, DebugGeometry.Instance.items.Count( item => item.color == new ColorValue( 1, 0, 0 ) ) );
			}
		}

		// The floors were cut into cells when the map loaded; here a slanted quad is cut, indexed
		// and as a plain triangle list (S6: without indices).
		[Fact]
		public void MeshNodeSplitterCutsGeometryIntoBatchesThatLieInTheirCells()
		{
			using( new MapRun() )
			{
				Map map = Map.Instance;
				// The floor's shared vertices and first sub-mesh are split as indexed geometry,
				// and its declaration is reused to read the plain triangle.
				Mesh floor = MeshManager.Instance.Load( "Models/Floor.mesh" );
				SubMesh subMesh = floor.SubMeshes[ 0 ];
				VertexDeclaration declaration = floor.SharedVertexData.VertexDeclaration;
				List<byte[]> triangles = new List<byte[]>();
				foreach( Vec3 corner in new Vec3[] { new Vec3( -3, -3, 0 ), new Vec3( 9, -3, 2 ), new Vec3( 9, 9, 2 ) } )
				{
					// Each vertex packs the position and the normal (0, 0, 1) as six floats, 24
					// bytes in all.
					byte[] vertex = new byte[ 24 ];
					Buffer.BlockCopy( new float[] { corner.X, corner.Y, corner.Z, 0, 0, 1 }, 0, vertex, 0, 24 );
					triangles.Add( vertex );
				}

				foreach( bool indexed in new bool[] { true, false } )
				{
					List<MeshNodeSplitter.Batch> batches = new List<MeshNodeSplitter.Batch>();
					if( indexed )
						MeshNodeSplitter.SplitMesh( floor.SharedVertexData, subMesh.IndexData, null, new Vec3( 3, 3, 1 ),
							new Angles( 0, 10, 0 ).ToQuat(), new Vec3( 12, 12, 1 ), batches );
					else
						MeshNodeSplitter.SplitVertices( declaration, triangles, null, null, batches );
					// Both inputs must be cut into more than four batches.
					Assert.True( batches.Count > 4 );
					Bounds all = Bounds.Cleared;
					foreach( MeshNodeSplitter.Batch batch in batches )
					{
						Vec3 first = ( batch.Bounds.Minimum - map.MapBounds.Minimum ) / map.NodeSize;
						// The maximum is nudged down by 0.001 so that an edge lying on a cell
						// border counts in the lower cell. For example, a batch from 4 to 8 units
						// past the map minimum gives cells 1 and 1.999, both truncated to 1.
						Vec3 last = ( batch.Bounds.Maximum - map.MapBounds.Minimum ) / map.NodeSize - new Vec3( .001f, .001f, .001f );
						Assert.Equal( new Vec3( (int)first.X, (int)first.Y, (int)first.Z ), new Vec3( (int)last.X, (int)last.Y, (int)last.Z ) );
						// Indexed input gives batches with index data; the plain triangle list
						// gives batches without.
						Assert.Equal( indexed, batch.IndexData != null );
						all.Add( batch.Bounds.Minimum );
						all.Add( batch.Bounds.Maximum );
					}
					// For the triangle alone, the union of the batch bounds must equal its own
					// bounds, from (-3, -3, 0) to (9, 9, 2), so no part of it is cut away.
					Assert.True( indexed || ( all.Minimum - new Vec3( -3, -3, 0 ) ).Length() + ( all.Maximum - new Vec3( 9, 9, 2 ) ).Length() < .001f );
				}
			}
		}
	}

	/// <summary>
	/// GameApp uses the same static engine and file system as the other classes in this collection.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class GameMapTests
	{
		// The program's start shows the map; frames seen from zone A, from zone B and from zone A
		// again turned west queue other objects, and shutting down unloads the map.
		[Fact]
		public void GameRunsFramesOverTheMapAndItsStatisticsFollowTheCamera()
		{
			string directory = Path.Combine( Path.GetTempPath(), "game_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( directory );
			// The file system is mounted on the program's Data folder before Init, while the
			// config goes to a temporary folder.
			VirtualFileSystem.Init( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" ) );
			EngineApp.ConfigName = Path.Combine( directory, "Game.config" );
			try
			{
				GameApp app = new GameApp();
				Assert.True( EngineApp.Init( app ) );
				Assert.True( app.Create() );
				Assert.NotNull( Map.Instance );

				Vec3[] eyes = { new Vec3( 14, 0, 1.5f ), new Vec3( 1, 0, 1.5f ) };
				List<int> batches = new List<int>();
				// Runs after each frame. Frame 1 is the start view and moves the camera to zone B,
				// frame 2 moves it into zone A, and frame 3 requests exit, which leaves three
				// batch counts.
				RendererWorld.Instance.AfterRenderFrame += delegate()
				{
					batches.Add( RendererWorld.Instance.GetStatistics().BatchCount );
					Camera camera = RendererWorld.Instance.DefaultCamera;
					if( batches.Count <= eyes.Length )
					{
						camera.Position = eyes[ batches.Count - 1 ];
						camera.Direction = new Vec3( -1, 0, 0 );
					}
					else
						app.ShouldExit();
				};
				Assert.Equal( 0, app.Run() );
				Assert.Equal( 3, batches.Count );
				// Three distinct counts show that each view queued different objects.
				Assert.Equal( 3, batches.Distinct().Count() );

				EngineApp.Shutdown();
				Assert.Null( Map.Instance );
			}
			finally
			{
				// Cleanup runs even on failure; when the test got that far, Shutdown is called a
				// second time.
				EngineApp.Shutdown();
				EngineApp.ConfigName = null;
				VirtualFileSystem.Shutdown();
				Directory.Delete( directory, true );
			}
		}
	}
}
