/*
 * Checks how objects attached to scene nodes are moved, culled, queued for rendering and disposed.
 * Queued hooks the AddToRenderQueue event of every movable object that exists when it is called,
 * then renders one frame, so a test can compare which objects that frame queued. Objects placed at
 * z = -500 are expected to be queued and objects at z = 500 are not.
 */
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class SceneTests
	{
		/// <summary>
		/// Each call adds one more handler to each object, and the handlers from an earlier call
		/// keep filling that call's own list. The returned list keeps the order in which the frame
		/// queued the objects.
		/// </summary>
		static List<MovableObject> Queued( RendererWorld world )
		{
			List<MovableObject> queued = new List<MovableObject>();
			foreach( MovableObject movable in SceneManager.Instance.MovableObjects )
				movable.AddToRenderQueue += delegate( MovableObject sender, Camera camera, bool onlyShadowCasters, ref bool allowRender )
				{
					queued.Add( sender );
				};
			world._RenderOneFrame( 1 );
			return queued;
		}

		[Fact]
		public void ObjectsOnNodesAreMovedFoundVisibleAndDisposed()
		{
			using( new RendererRun() )
			{
				RendererWorld world = RendererWorld.Instance;
				SceneManager scene = SceneManager.Instance;
				SceneNode node = new SceneNode();
				MovableObject[] objects = { scene.CreateMeshObject( "Models/Box.mesh" ), scene.CreateParticleSystem( "Smoke" ),
					scene.CreateBillboardSet(), scene.CreateRibbonTrail( 2, 10 ), scene.CreateLight() };
				foreach( MovableObject movable in objects )
					node.Attach( movable );
				// A node with attached objects is listed among the last created nodes until the
				// next frame empties the list.
				Assert.Contains( node, scene._LastCreatedSceneNodes );

				node.Position = new Vec3( 0, 0, -500 );
				// The box spans x 0 to 3, y 0 to 1 and z -1 to 0. Moved to z = -500 that gives
				// bounds from (0, 0, -501) to (3, 1, -500), and the node's other objects leave
				// these bounds as they are.
				Assert.Equal( new Bounds( new Vec3( 0, 0, -501 ), new Vec3( 3, 1, -500 ) ), node.GetWorldBounds() );
				// All five objects are queued, in the order they were created.
				Assert.Equal( objects, Queued( world ) );
				Assert.Empty( scene._LastCreatedSceneNodes );

				node.Position = new Vec3( 0, 0, 500 );
				// At z = 500 the frame queues nothing.
				Assert.Empty( Queued( world ) );

				// Disposing an object detaches it from its node and removes it from the scene
				// manager's list.
				foreach( MovableObject movable in objects )
					movable.Dispose();
				Assert.Empty( node.MovableObjects );
				Assert.DoesNotContain( objects[ 0 ], scene.MovableObjects );
				node.Dispose();
				Assert.DoesNotContain( node, scene.SceneNodes );
			}
		}

		[Fact]
		public void DrawModelsOffSkipsMeshObjects()
		{
			using( new RendererRun() )
			{
				SceneNode node = new SceneNode();
				node.Position = new Vec3( 0, 0, -500 );
				MeshObject mesh = SceneManager.Instance.CreateMeshObject( "Models/Box.mesh" );
				RenderLight light = SceneManager.Instance.CreateLight();
				node.Attach( mesh );
				node.Attach( light );
				// With DrawModels off, the frame drops the mesh and queues only the light.
				SceneManager.Instance.DrawModels = false;
				Assert.Equal( new MovableObject[] { light }, Queued( RendererWorld.Instance ) );
			}
		}

		[Fact]
		public void StaticMeshObjectIsQueuedWithItsMaterial()
		{
			using( new RendererRun() )
			{
				Mesh mesh = MeshManager.Instance.Load( "Models/Box.mesh" );
				SubMesh subMesh = mesh.SubMeshes[ 1 ];
				Material material = MaterialManager.Instance.GetByName( "Walls" );
				StaticMeshObject staticMesh = new StaticMeshObject( mesh.Bounds, new Vec3( 0, 0, -500 ), Quat.Identity,
					new Vec3( 1, 1, 1 ), material, subMesh.VertexData.Clone( true ), null, true );
				Assert.Same( material, staticMesh.Material );
				// An object that opts out of scene culling sits in a separate list. Dispose has to
				// remove it from that list, as the last assertion checks.
				staticMesh.AllowSceneManagementCulling = false;
				int queued = 0;
				staticMesh.AddToRenderQueue += delegate( StaticMeshObject sender, Camera camera, ref bool allowRender ) { queued++; };
				// The object is moved after it is built and is still queued once and drawn as one
				// batch.
				staticMesh.Position = new Vec3( 1, 2, 3 );
				RendererWorld.Instance._RenderOneFrame( 1 );
				Assert.Equal( 1, queued );
				Assert.Equal( 1, RendererWorld.Instance.GetStatistics().BatchCount );
				staticMesh.Dispose();
				Assert.Empty( SceneManager.Instance._NoSceneManagementCullingStaticMeshObjects );
			}
		}

		[Fact]
		public void LightAttenuationSetterKeepsTheOtherValues()
		{
			using( new RendererRun() )
			{
				RenderLight light = SceneManager.Instance.CreateLight();
				// Setting the range after the linear term has to keep the linear value and leave
				// the constant at 1.
				light.AttenuationLinear = .5f;
				light.AttenuationRange = 30;
				Assert.Equal( 30, light.AttenuationRange );
				Assert.Equal( 1, light.AttenuationConstant );
				Assert.Equal( .5f, light.AttenuationLinear );
				light.Type = RenderLightType.Spot;
				Assert.Equal( RenderLightType.Spot, light.Type );
			}
		}

		[Fact]
		public void AmbientLightIsReadFromTheSceneManager()
		{
			using( new RendererRun() )
				Assert.Equal( new ColorValue( 0, 0, 0, 1 ), SceneManager.Instance.AmbientLight );
		}
	}
}
