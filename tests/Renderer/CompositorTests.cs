/*
 * Covers GPU programs and compositors registered from scripts during a RendererRun, and the
 * lifecycle of compositor instances on the default viewport. BloomInstance is picked for the
 * "Bloom" compositor through its attribute. It counts OnCreate and OnDestroy calls, so the tests
 * can see when real resources are built and torn down. Changes to Enabled take effect only when
 * the next frame renders.
 */
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[CompositorName( "Bloom" )]
	class BloomInstance : CompositorInstance
	{
		/// <summary>
		/// Public counters that the tests read directly after each frame.
		/// </summary>
		public int created, destroyed;

		protected override void OnCreate() { created++; }
		protected override void OnDestroy() { destroyed++; }
	}

	[Collection( "VirtualFileSystem" )]
	public class CompositorTests
	{
		[Fact]
		public void ScriptedProgramsAndCompositorsAreRegistered()
		{
			using( new RendererRun() )
			{
				Assert.NotNull( GpuProgramManager.Instance.GetByName( "Shaders/Lit1" ) );
				Assert.Null( GpuProgramManager.Instance.GetByName( "Shaders/None" ) );
				// With Shaders/Lit1 taken, the name returned for the base Shaders/Lit is
				// Shaders/Lit2.
				Assert.Equal( "Shaders/Lit2", GpuProgramManager.Instance.GetUniqueName( "Shaders/Lit" ) );

				RendererWorld world = RendererWorld.Instance;
				CompositorInstance glow = world.DefaultViewport.AddCompositor( "Glow" );
				Assert.Equal( "Glow", glow.Compositor.Name );
				Assert.Equal( 2, new System.Collections.Generic.List<CompositionTechnique>( glow.Compositor.Techniques ).Count );
				glow.Enabled = true;
				world._RenderOneFrame( 1 );
				// After a frame has rendered, the instance runs the first of the two techniques.
				Assert.Same( System.Linq.Enumerable.First( glow.Compositor.Techniques ), glow.Technique );
			}
		}

		[Fact]
		public void CompositorInstancesAreEnabledAndRebuilt()
		{
			using( new RendererRun() )
			{
				RendererWorld world = RendererWorld.Instance;
				BloomInstance bloom = (BloomInstance)world.DefaultViewport.AddCompositor( "Bloom" );
				bloom.Enabled = true;
				// RealEnabled lags behind Enabled until a frame renders.
				Assert.False( bloom.RealEnabled );
				world._RenderOneFrame( 1 );
				Assert.True( bloom.RealEnabled );
				Assert.Equal( 1, bloom.created );

				// Turning ForceEnableCompositors off destroys the instance's resources on the next
				// frame. Turning it back on recreates them, so created reaches 2.
				world.ForceEnableCompositors = false;
				world._RenderOneFrame( 2 );
				Assert.False( bloom.RealEnabled );
				Assert.Equal( 1, bloom.destroyed );

				world.ForceEnableCompositors = true;
				world._RenderOneFrame( 3 );
				Assert.Equal( 2, bloom.created );
				// DisableAllCompositors clears Enabled as well as RealEnabled.
				world.DisableAllCompositors();
				world._RenderOneFrame( 4 );
				Assert.False( bloom.Enabled );
				Assert.False( bloom.RealEnabled );
			}
		}
	}
}
