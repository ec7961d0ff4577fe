/*
 * Exercises renderer code paths that get odd or partial input: unrecognised GPU descriptions,
 * native errors raised while resources are set up, emitter types the engine does not know,
 * comment-only scripts and a renderer that never started. Every test but the last builds its own
 * RendererRun, so a data folder, the file system and the renderer are made and torn down around
 * it. The VirtualFileSystem collection keeps these tests from running in parallel with the other
 * tests that mount the file system.
 */
using System.IO;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class RendererFaultTests
	{
		[Theory]
		[InlineData( "ATI Radeon X1800 XT", GPUCodeNames.Radeon_R500 )]
		[InlineData( "Radeon 9600", GPUCodeNames.Radeon_R300 )]
		[InlineData( "NVIDIA GeForce 6800 GT", GPUCodeNames.GeForce_NV40 )]
		[InlineData( "GeForce4 MX 440", GPUCodeNames.GeForce_NV10 )]
		[InlineData( "GeForce FX Go 5200", GPUCodeNames.GeForce_NV30 )]
		[InlineData( "Quadro FX 4500", GPUCodeNames.GeForce_G70 )]
		[InlineData( "Stand-in renderer", GPUCodeNames.Unknown )]
		public void GpuFamilyIsDetectedFromTheDescription( string description, GPUCodeNames expected )
		{
			// The last row gives a description that matches no family, so the call has to return
			// Unknown and not throw.
			Assert.Equal( expected, Module1.DetectGpuCodeName( description ) );
		}

		[Fact]
		public void NativeErrorsAreCollectedUntilResourcesAreReadyThenRaised()
		{
			using( new RendererRun() )
			{
				RendererWorld world = RendererWorld.Instance;
				string raised = null;
				world._InternalLogMessage += delegate( string message ) { raised = message; };
				// Clearing resourcesInitialized puts the world back in the phase where native
				// exception messages are collected. The critical message is expected to be stored
				// without its OGRE EXCEPTION(...) prefix, and to be raised as well.
				world.resourcesInitialized = false;
				Ogre.Root.logMessage( "OGRE EXCEPTION(5:Foo): bad file", Ogre.LogMessageLevel.LML_CRITICAL );
				Assert.Equal( new[] { "bad file" }, world.resourceInitializationErrors.ToArray() );
				Assert.Equal( "bad file", raised );
				// Once resources are ready, an ordinary message is not collected. It is raised
				// with an "OGRE: " prefix.
				world.resourcesInitialized = true;
				Ogre.Root.logMessage( "plain", Ogre.LogMessageLevel.LML_NORMAL );
				Assert.Equal( "OGRE: plain", raised );
			}
		}

		[Fact]
		public unsafe void StaticMeshTechniqueComesFromItsMaterialUnlessForced()
		{
			using( new RendererRun() )
			{
				Material walls = MaterialManager.Instance.GetByName( "Walls" );
				StaticMeshObject staticMesh = new StaticMeshObject( Bounds.Cleared, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ),
					null, null, null, false );
				// No material was given, so the native renderable has no technique and the pointer
				// reads back as null.
				Assert.True( Module1.GetTechniquePtr( staticMesh.realRenderable ) == null );
				staticMesh.Material = walls;
				// Setting Material makes the renderable use the material's first technique.
				// Setting ForceTechnique then takes precedence over it.
				Assert.True( Module1.GetTechniquePtr( staticMesh.realRenderable ) == walls.Techniques[ 0 ].realObject );
				Technique forced = MaterialManager.Instance.GetByName( "BaseWhite" ).Techniques[ 0 ];
				staticMesh.ForceTechnique = forced;
				Assert.True( Module1.GetTechniquePtr( staticMesh.realRenderable ) == forced.realObject );
				staticMesh.Position = new Vec3( 1, 2, 3 );
				// The position is pushed into the native renderable, so its z reads back as 3.
				Assert.Equal( 3, Module1.GetPositionPtr( staticMesh.realRenderable )->z );
				staticMesh.Dispose();
			}
		}

		[Fact]
		public unsafe void TexturesLoadedByNameAndTheGuiWhiteTextureAreTwoDimensional()
		{
			using( new RendererRun() )
			{
				// The type is read from the native object behind each texture, both for a file
				// loaded by name and for the white texture.
				Assert.Equal( (int)Texture.Type.Type2D, TextureManager.Instance.Load( "Image.png" ).pRealObjectPtr->get()->type );
				Assert.Equal( (int)Texture.Type.Type2D, TextureManager.Instance.GetWhiteTexture().pRealObjectPtr->get()->type );
			}
		}

		[Fact]
		public void UnknownEmitterTypeIsSkippedWhenAskingForAlwaysEmitted()
		{
			using( RendererRun run = new RendererRun() )
			{
				// The script declares one emitter of an unknown type. Emitters[0] is expected to
				// be null, and IsAlwaysEmitted has to step over that null slot.
				File.WriteAllText( Path.Combine( run.Directory, "Odd.particle" ), "Odd\n{\n\temitter Strange\n\t{\n\t}\n}\n" );
				ParticleSystem system = SceneManager.Instance.CreateParticleSystem( "Odd" );
				Assert.Null( system.Emitters[ 0 ] );
				Assert.False( system.IsAlwaysEmitted() );
				// Smoke has a real Point emitter, and it is still expected not to be always
				// emitted.
				Assert.True( SceneManager.Instance.CreateParticleSystem( "Smoke" ).IsAlwaysEmitted() == false );
			}
		}

		[Fact]
		public void TemplateNameIsTheFirstLineThatIsNoComment()
		{
			using( RendererRun run = new RendererRun() )
			{
				// This file holds only a blank line and a comment, so no template name is found
				// and an empty string comes back. For Smoke.particle the leading comment is
				// skipped and the name comes back as Smoke.
				File.WriteAllText( Path.Combine( run.Directory, "Empty.particle" ), "\n// only a comment" );
				Assert.Equal( "Smoke", ParticleSystemManager.Instance.ReadTemplateNameFromFile( "Smoke.particle" ) );
				Assert.Equal( "", ParticleSystemManager.Instance.ReadTemplateNameFromFile( "Empty.particle" ) );
			}
		}

		[Fact]
		public void ManualRendererShutsDownWhenNeverInitialised()
		{
			// The test passes as long as ShutdownInternal returns without throwing on a renderer
			// that was never initialised.
			new ManualRenderer().ShutdownInternal();
		}
	}
}
