/*
 * Builds a throwaway data folder under the system temp path, fills it with the assets the renderer
 * tests load, mounts it and starts the renderer. The files are written before
 * VirtualFileSystem.Init mounts the folder, and the renderer starts only after the mount. Dispose
 * undoes these steps in reverse order: the renderer stops before the file system it reads from is
 * shut down, and the folder is deleted last.
 */
using System;
using System.IO;
using Engine.FileSystem;
using Engine.Renderer;

namespace Tests.Renderer
{
	/// <summary>
	/// A data folder with a mesh, its skeleton, a material, program, compositor and particle script
	/// and an image,
	/// mounted through VirtualFileSystem, and a renderer started as EngineApp starts it; both are
	/// taken down on Dispose.
	/// </summary>
	public class RendererRun : IDisposable
	{
		/// <summary>
		/// A fresh GUID in the folder name gives every run its own folder, so runs one after
		/// another never share files.
		/// </summary>
		public readonly string Directory = Path.Combine( Path.GetTempPath(), "renderer_" + Guid.NewGuid().ToString( "N" ) );

		/// <summary>
		/// The first submesh uses the three shared vertices and BaseWhite. The second has four
		/// vertices of its own, 32-bit indexes and two faces, on Walls. One face plus two faces
		/// gives the three triangles counted in the frame statistics. Across all vertices the
		/// positions span x 0 to 3, y 0 to 1 and z -1 to 0, the extent SceneTests checks as world
		/// bounds.
		/// </summary>
		public const string Mesh = @"<mesh>
	<sharedgeometry vertexcount=""3""><vertexbuffer positions=""true"" normals=""true"">
		<vertex><position x=""0"" y=""0"" z=""0""/><normal x=""0"" y=""0"" z=""1""/></vertex>
		<vertex><position x=""1"" y=""0"" z=""0""/><normal x=""0"" y=""0"" z=""1""/></vertex>
		<vertex><position x=""0"" y=""1"" z=""0""/><normal x=""0"" y=""0"" z=""1""/></vertex>
	</vertexbuffer></sharedgeometry>
	<submeshes>
		<submesh material=""BaseWhite"" usesharedvertices=""true""><faces count=""1""><face v1=""0"" v2=""1"" v3=""2""/></faces></submesh>
		<submesh material=""Walls"" usesharedvertices=""false"" use32bitindexes=""true"">
			<faces count=""2""><face v1=""0"" v2=""1"" v3=""2""/><face v1=""2"" v2=""1"" v3=""3""/></faces>
			<geometry vertexcount=""4""><vertexbuffer positions=""true"" normals=""true"" texture_coords=""1"">
				<vertex><position x=""2"" y=""0"" z=""0""/><normal x=""0"" y=""0"" z=""1""/><texcoord u=""0"" v=""0""/></vertex>
				<vertex><position x=""3"" y=""0"" z=""0""/><normal x=""0"" y=""0"" z=""1""/><texcoord u=""1"" v=""0""/></vertex>
				<vertex><position x=""2"" y=""1"" z=""0""/><normal x=""0"" y=""0"" z=""1""/><texcoord u=""0"" v=""1""/></vertex>
				<vertex><position x=""3"" y=""1"" z=""-1""/><normal x=""0"" y=""0"" z=""1""/><texcoord u=""1"" v=""1""/></vertex>
			</vertexbuffer></geometry>
		</submesh>
	</submeshes>
	<skeletonlink name=""Models/Box.skeleton""/>
	<animations><animation name=""Wave"" length=""2""><tracks><track target=""submesh"" index=""1"" type=""morph""/></tracks></animation></animations>
</mesh>";

		public RendererRun()
		{
			// Directory.CreateDirectory also creates every missing parent, so this one call makes
			// the run folder as well.
			System.IO.Directory.CreateDirectory( Path.Combine( Directory, "Models" ) );
			File.WriteAllText( Path.Combine( Directory, "Models", "Box.mesh.xml" ), Mesh );
			// The mesh's skeletonlink names Models/Box.skeleton, so the skeleton is written next
			// to the mesh. The skeleton has two bones, Arm parented to Root, and one animation.
			File.WriteAllText( Path.Combine( Directory, "Models", "Box.skeleton.xml" ), @"<skeleton>
	<bones><bone id=""0"" name=""Root""><position x=""0"" y=""0"" z=""0""/></bone><bone id=""1"" name=""Arm""><position x=""1"" y=""0"" z=""0""/></bone></bones>
	<bonehierarchy><boneparent bone=""Arm"" parent=""Root""/></bonehierarchy>
	<animations><animation name=""Walk"" length=""1.5""/></animations>
</skeleton>" );
			// Walls has one technique with two empty passes. StaticMeshObject tests read the
			// technique back as Techniques[0].
			File.WriteAllText( Path.Combine( Directory, "Walls.material" ), "// walls\nmaterial Walls\n{\n\ttechnique\n\t{\n\t\tpass\n\t\t{\n\t\t}\n\t\tpass\n\t\t{\n\t\t}\n\t}\n}\n" );
			// The second program header separates its words with a tab and a double space, unlike
			// the first.
			File.WriteAllText( Path.Combine( Directory, "Shaders.program" ), "vertex_program Shaders/Lit0 glsl\n{\n\tsource Lit.vert\n}\nfragment_program\tShaders/Lit1  glsl\n{\n}\n" );
			File.WriteAllText( Path.Combine( Directory, "Glow.compositor" ), "compositor Glow\n{\n\ttechnique\n\t{\n\t}\n\ttechnique\n\t{\n\t}\n}\n" );
			File.WriteAllText( Path.Combine( Directory, "Smoke.particle" ), "// smoke\nSmoke\n{\n\tquota 50\n\temitter Point\n\t{\n\t\tduration 2\n\t}\n\taffector Scaler\n\t{\n\t}\n}\n" );
			// This makes a 2 x 1 image whose second pixel is (40, 50, 60) at full alpha.
			// TextureTests reads that pixel back. The bitmap is disposed once it is saved as PNG.
			using( System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap( 2, 1 ) )
			{
				bitmap.SetPixel( 0, 0, System.Drawing.Color.FromArgb( 255, 10, 20, 30 ) );
				bitmap.SetPixel( 1, 0, System.Drawing.Color.FromArgb( 255, 40, 50, 60 ) );
				bitmap.Save( Path.Combine( Directory, "Image.png" ), System.Drawing.Imaging.ImageFormat.Png );
			}
			VirtualFileSystem.Init( Directory );
			// The renderer starts with an empty first argument and default shader limits. A false
			// result is turned into an exception so the test stops here.
			if( !RendererWorld._Init( "", false, default( RenderSystem.MaxPixelShaders ), default( RenderSystem.MaxVertexShaders ) ) )
				throw new Exception( "The renderer did not start." );
		}

		public void Dispose()
		{
			// Shutting down the renderer clears its singletons, which RendererStartStopTests
			// checks after each run.
			RendererWorld._Shutdown();
			VirtualFileSystem.Shutdown();
			System.IO.Directory.Delete( Directory, true );
		}
	}
}
