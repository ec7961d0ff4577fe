/*
 * Exercises looking up materials that scripts define, editing their techniques and passes, and
 * reading the names declared in material and GPU program script files. Each test runs inside a
 * RendererRun, whose Directory is where extra script files are written for the managers to read.
 */
using System.IO;
using Engine.FileSystem;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class MaterialTests
	{
		[Fact]
		public void MaterialsTechniquesAndPassesAreFoundAndEdited()
		{
			using( new RendererRun() )
			{
				MaterialManager manager = MaterialManager.Instance;
				Material walls = manager.GetByName( "Walls" );
				// Repeated lookups by name return the same instance.
				Assert.Same( walls, manager.GetByName( "Walls" ) );
				Assert.Equal( "Walls.material", walls.FileName );
				Assert.True( manager.Exists( "BaseWhite" ) );
				Assert.Null( manager.GetByName( "Missing" ) );

				Technique technique = walls.Techniques[ 0 ];
				Assert.True( technique.IsSupported() );
				Assert.Equal( 2, technique.Passes.Count );
				// CreatePass appends a third pass, and removing index 0 shifts it to index 1,
				// which leaves two.
				Pass added = technique.CreatePass();
				technique.RemovePass( 0 );
				Assert.Equal( 2, technique.Passes.Count );
				Assert.Same( added, technique.Passes[ 1 ] );
				technique.RemoveAllPasses();
				Assert.Empty( technique.Passes );

				manager.DefaultAnisotropy = 8;
				Assert.Equal( 8, manager.DefaultAnisotropy );
			}
		}

		[Fact]
		public void ProgramAndMaterialNamesAreReadFromScripts()
		{
			using( RendererRun run = new RendererRun() )
			{
				File.WriteAllText( Path.Combine( run.Directory, "Programs.program" ),
					"vertex_program Skin hlsl\n{\n}\nfragment_program Lit cg\n{\n}\n" );
				// A missing file yields an empty result, not an exception.
				Assert.Equal( new[] { "Walls" }, MaterialManager.Instance.ReadMaterialNamesFromFile( "Walls.material" ) );
				Assert.Empty( MaterialManager.Instance.ReadMaterialNamesFromFile( "Missing.material" ) );
				// Names come back in declaration order, whether vertex or fragment programs.
				Assert.Equal( new[] { "Skin", "Lit" }, GpuProgramManager.Instance.ReadProgramNamesFromFile( "Programs.program" ) );
			}
		}
	}
}
