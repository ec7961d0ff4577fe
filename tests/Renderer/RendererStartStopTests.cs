/*
 * Checks the renderer's life cycle and the work done per frame: repeated start and stop, a window
 * built on an existing control, debug geometry that lasts one frame, and frame events, queue
 * listeners and statistics. Each test starts the renderer through RendererRun, and its using block
 * stops the renderer again.
 */
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class RendererStartStopTests
	{
		/// <summary>
		/// Records the group of every render queue invocation, in the order the scene manager
		/// starts them.
		/// </summary>
		class Listener : RenderQueueListener
		{
			public readonly List<RenderQueueGroupID> started = new List<RenderQueueGroupID>();

			protected override void OnRenderQueueStarted( RenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
			{
				started.Add( queueGroupId );
			}
		}

		[Fact]
		public void StartsAndStopsTwiceInARow()
		{
			// Two rounds show that a stopped renderer can start again. After each stop the
			// singleton instances are expected to be null.
			for( int n = 0; n < 2; n++ )
			{
				using( new RendererRun() )
				{
					RendererWorld world = RendererWorld.Instance;
					// With no external handle set, the window is expected at 800 x 600.
					Assert.Equal( new Vec2i( 800, 600 ), world.RenderWindow.Size );
					Assert.Same( world.DefaultCamera, world.DefaultViewport.Camera );
					Assert.NotNull( SceneManager.Instance );
					Assert.NotNull( MaterialManager.Instance );
					Assert.NotNull( MeshManager.Instance );
					Assert.Equal( "OGRE 1.4.5 Eihort", world.DriverName );
					// A resize has to reach the default viewport, whose pixel rectangle then ends
					// at the new size.
					world.RenderWindow._WindowMovedOrResized( true, new Vec2i( 320, 200 ) );
					Assert.Equal( new Vec2i( 320, 200 ), world.DefaultViewport.DimensionsInPixels.Maximum );
				}
				Assert.Null( RendererWorld.Instance );
				Assert.Null( SceneManager.Instance );
				Assert.Null( TextureManager.Instance );
			}
		}

		[Fact]
		public void WindowIsMadeOverTheExternalHandle()
		{
			using( System.Windows.Forms.Control control = new System.Windows.Forms.Control() )
			{
				control.ClientSize = new System.Drawing.Size( 320, 240 );
				// ExternalWindowHandle is static, so the finally block resets it. Otherwise later
				// runs would build their window on this disposed control.
				RendererWorld.ExternalWindowHandle = control.Handle;
				try
				{
					using( new RendererRun() )
						Assert.Equal( new Vec2i( 320, 240 ), RendererWorld.Instance.RenderWindow.Size );
				}
				finally
				{
					RendererWorld.ExternalWindowHandle = System.IntPtr.Zero;
				}
			}
		}

		[Fact]
		public void DebugGeometryIsKeptForOneFrame()
		{
			using( new RendererRun() )
			{
				DebugGeometry geometry = DebugGeometry.Instance;
				// Each item keeps the color and depth-test state in force when it was added. The
				// line gets depth test on by default, and the arrow and the shapes after it get it
				// off.
				geometry.Color = new ColorValue( 1, 0, 0 );
				geometry.AddLine( Vec3.Zero, new Vec3( 1, 0, 0 ) );
				geometry.DepthTest = false;
				geometry.AddArrow( Vec3.Zero, new Vec3( 0, 1, 0 ) );
				geometry.AddSphere( new Sphere( Vec3.Zero, 1 ), 4 );
				geometry.AddVertexIndexBuffer( new[] { Vec3.Zero, new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ) }, new[] { 0, 1, 2 },
					Mat4.Identity, true, false );
				// The line, the arrow, the sphere and the vertex/index buffer each add one item,
				// four in all.
				Assert.Equal( 4, geometry.items.Count );
				Assert.Equal( new ColorValue( 1, 0, 0 ), geometry.items[ 0 ].color );
				Assert.True( geometry.items[ 0 ].depthTest );
				Assert.False( geometry.items[ 1 ].depthTest );
				// Rendering one frame draws the queued items and then empties the list.
				RendererWorld.Instance._RenderOneFrame( 1 );
				Assert.Empty( geometry.items );
			}
		}

		[Fact]
		public void FrameRunsListenersInGroupOrderAndFillsStatistics()
		{
			using( new RendererRun() )
			{
				RendererWorld world = RendererWorld.Instance;
				int before = 0, after = 0;
				world.BeforeRenderFrame += delegate { before++; };
				world.AfterRenderFrame += delegate { after++; };
				Camera updated = null;
				// Replacing _UpdateSceneGraph lets the test see which camera the frame updates the
				// scene graph for.
				SceneManager.Instance._UpdateSceneGraph = delegate( Camera camera ) { updated = camera; };
				Listener listener = new Listener();
				SceneManager.Instance.AddRenderQueueListener( listener, false );
				SceneNode node = new SceneNode();
				// At z = -500 the mesh and light are in view, which produces the batch, triangle
				// and light counts checked below.
				node.Position = new Vec3( 0, 0, -500 );
				node.Attach( SceneManager.Instance.CreateMeshObject( "Models/Box.mesh" ) );
				node.Attach( SceneManager.Instance.CreateLight() );

				Assert.True( world._RenderOneFrame( 1 ) );
				Assert.True( world._RenderOneFrame( 1.5f ) );

				Assert.Same( world.DefaultCamera, updated );
				Assert.Equal( 2, before );
				Assert.Equal( 2, after );
				Assert.Equal( 1.5f, world.LastRenderTime );
				Assert.Equal( 1, world.LastButOneRenderTime );
				// Each frame starts the Main group and then the Overlay group, so two frames give
				// four entries.
				Assert.Equal( new[] { RenderQueueGroupID.Main, RenderQueueGroupID.Overlay,
					RenderQueueGroupID.Main, RenderQueueGroupID.Overlay }, listener.started.ToArray() );
				RendererWorld.Statistics statistics = world.GetStatistics();
				// RendererRun.Mesh has two submeshes, so two batches, and one face plus two faces,
				// so three triangles. The single light is the one attached above.
				Assert.Equal( 2, statistics.BatchCount );
				Assert.Equal( 3, statistics.TriangleCount );
				Assert.Equal( 1, statistics.LightCount );
			}
		}
	}
}
