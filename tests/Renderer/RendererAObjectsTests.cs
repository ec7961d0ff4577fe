/*
 * Covers renderer scene objects within a RendererRun: projection, rays and culling for the default
 * camera, vertex animation tracks on a loaded mesh, billboards, particle emitters and affectors,
 * and saving and loading images. It ends with the material editor, which picks the first material
 * from a script file chosen through a replaceable file-picking callback.
 */
using System;
using System.IO;
using System.Linq;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class RendererAObjectsTests
	{
		[Fact]
		public void CameraProjectsPointsCastsRaysAndTestsBoxes()
		{
			using( new RendererRun() )
			{
				Camera camera = RendererWorld.Instance.DefaultCamera;
				camera.AspectRatio = 2;
				Assert.Equal( new Vec3( 0, 0, -1 ), camera.Direction );
				Assert.Equal( new Vec3( 0, 1, 0 ), camera.Up );

				// A point straight down the view direction projects to the screen centre.
				Vec2 center = camera.ProjectToScreenCoordinates( new Vec3( 0, 0, -300 ) );
				Assert.Equal( .5f, center.X, 4 );
				Assert.Equal( .5f, center.Y, 4 );
				Vec3 point = new Vec3( 40, 30, -300 );
				Vec2 screen = camera.ProjectToScreenCoordinates( point );
				// Screen Y grows downward, so a point up and to the right gives X above .5 and Y
				// below .5.
				Assert.True( screen.X > .5f && screen.Y < .5f );
				Ray ray = camera.GetCameraToViewportRay( screen );
				Vec3 toPoint = point - ray.Origin, direction = ray.Direction;
				toPoint.Normalize();
				direction.Normalize();
				// The ray cast back through that screen point must head toward the original point,
				// and the normalised directions agree to 3 digits.
				Assert.Equal( 0, ( direction - toPoint ).Length(), 3 );

				// Bounds at z -500 lie ahead of a camera looking down -Z, bounds at +500 lie
				// behind it, and at x 1000 they are outside the side planes.
				Assert.True( camera.IsIntersectsFast( new Bounds( new Vec3( -1, -1, -501 ), new Vec3( 1, 1, -499 ) ) ) );
				Assert.False( camera.IsIntersectsFast( new Bounds( new Vec3( -1, -1, 499 ), new Vec3( 1, 1, 501 ) ) ) );
				Assert.False( camera.IsIntersectsFast( new Bounds( new Vec3( 1000, -1, -501 ), new Vec3( 1002, 1, -499 ) ) ) );
			}
		}

		[Fact]
		public unsafe void VertexTracksAreCreatedListedAndDestroyed()
		{
			using( new RendererRun() )
			{
				Animation wave = MeshManager.Instance.Load( "Models/Box.mesh" ).GetAnimation( "Wave" );
				// Counted first, so the check holds whatever tracks the file already defines.
				int count = wave.VertexTracks.Count();
				// Handle 9 is the key that Single and DestroyVertexTrack use.
				VertexAnimationTrack track = wave.CreateVertexTrack( 9, VertexAnimationType.Pose );
				Assert.Equal( 9, track.Handle );
				Assert.Equal( VertexAnimationType.Pose, track.AnimationType );
				Assert.Equal( count + 1, wave.VertexTracks.Count() );
				Assert.Same( track, wave.VertexTracks.Single( t => t.Handle == 9 ) );
				wave.DestroyVertexTrack( 9 );
				Assert.Equal( count, wave.VertexTracks.Count() );
			}
		}

		[Fact]
		public void BillboardsStartOpaqueWhiteAndKeepTheirDimensions()
		{
			using( new RendererRun() )
			{
				BillboardSet set = SceneManager.Instance.CreateBillboardSet();
				Billboard billboard = set.CreateBillboard( new Vec3( 1, 2, 3 ) );
				// A new billboard is opaque white at the given position, and ResetDimensions makes
				// it drop its own size again.
				Assert.Equal( new ColorValue( 1, 1, 1, 1 ), billboard.Color );
				Assert.Equal( new Vec3( 1, 2, 3 ), billboard.Position );
				Assert.False( billboard.HasOwnDimensions() );
				billboard.SetDimensions( new Vec2( 2, 3 ) );
				Assert.Equal( new Vec2( 2, 3 ), billboard.GetOwnDimensions() );
				billboard.ResetDimensions();
				Assert.False( billboard.HasOwnDimensions() );
				Assert.Same( billboard, set.Billboards.Single() );
				set.Dispose();
				// Disposing the set empties Billboards.
				Assert.Empty( set.Billboards );
			}
		}

		[Fact]
		public void EmittersAndAffectorsEditTheirNativeParameters()
		{
			using( new RendererRun() )
			{
				ParticleSystem smoke = SceneManager.Instance.CreateParticleSystem( "Smoke" );
				ParticleEmitter emitter = smoke.Emitters[ 0 ];
				// ToString gives the emitter's type name.
				Assert.Equal( "Point", emitter.ToString() );
				// a duration without a repeat delay emits once
				Assert.Equal( new Range( 2, 2 ), emitter.Duration );
				Assert.False( emitter.IsAlwaysEmitted() );
				ScaleAffector scaler = (ScaleAffector)smoke.Affectors[ 0 ];
				// The value is written and read back through the affector.
				scaler.Adjust = 3;
				Assert.Equal( 3, scaler.Adjust );
				smoke.Dispose();
			}
		}

		[Fact]
		public void ImagesAreSavedAndLoadedAsGreyOrColour()
		{
			using( RendererRun run = new RendererRun() )
			{
				// Eight bytes, one per pixel of a 4×2 image.
				byte[] mask = { 0, 10, 20, 30, 40, 50, 60, 255 };
				Assert.True( ImageManager.Save( Path.Combine( run.Directory, "Mask.png" ), mask, new Vec2i( 4, 2 ), 1, PixelFormat.A8, 1, 0 ) );
				byte[] data;
				Vec2i size;
				int depth, faces, mipmaps;
				PixelFormat format;
				Assert.True( ImageManager.Load( "Mask.png", out data, out size, out depth, out format, out faces, out mipmaps ) );
				// Saved as A8, the PNG loads back as single-channel L8 with the same bytes.
				Assert.Equal( PixelFormat.L8, format );
				Assert.Equal( new Vec2i( 4, 2 ), size );
				Assert.Equal( mask, data );

				Assert.True( ImageManager.Load( "Image.png", out data, out size, out depth, out format, out faces, out mipmaps ) );
				Assert.Equal( PixelFormat.A8R8G8B8, format );
				// Image.png loads as four bytes per pixel, two pixels here, each ending in 255.
				Assert.Equal( new byte[] { 30, 20, 10, 255, 60, 50, 40, 255 }, data );
				Assert.False( ImageManager.Load( "Missing.png", out data, out size, out depth, out format, out faces, out mipmaps ) );
				// Saving with a .dds name fails and returns false.
				Assert.False( ImageManager.Save( Path.Combine( run.Directory, "Mask.dds" ), mask, new Vec2i( 4, 2 ), 1, PixelFormat.A8, 1, 0 ) );
			}
		}

		[Fact]
		public void MaterialEditorReturnsTheFirstMaterialOfTheChosenScript()
		{
			using( RendererRun run = new RendererRun() )
			{
				// The script opens with a comment line and a "material" line with no name, before
				// "Material Rock"; the editor returns Rock.
				File.WriteAllText( Path.Combine( run.Directory, "Two.material" ), "// two\nmaterial   \nMaterial Rock\n{\n}\nmaterial Sand\n" );
				string offered = null;
				string chosen = "Two.material";
				// The callback records the file it is offered, replaces it with chosen, and
				// reports success only when chosen is not null.
				ResourceUtils.UITypeEditorEditValue = delegate( string type, ref string fileName, object owner )
				{
					offered = fileName;
					fileName = chosen;
					return chosen != null;
				};
				try
				{
					EditorMaterialUITypeEditor editor = new EditorMaterialUITypeEditor();
					Assert.Equal( "Rock", editor.EditValue( null, null, "Walls" ) );
					// The file offered is the script of the current material, Walls.
					Assert.Equal( "Walls.material", offered );
					chosen = "Missing.material";
					// A chosen file that does not exist, or a cancelled choice, leaves the old
					// value unchanged.
					Assert.Equal( "Walls", editor.EditValue( null, null, "Walls" ) );
					chosen = null;
					Assert.Equal( "Walls", editor.EditValue( null, null, "Walls" ) );
				}
				finally
				{
					// Cleared in finally so that later tests do not run with this callback.
					ResourceUtils.UITypeEditorEditValue = null;
				}
			}
		}
	}
}
