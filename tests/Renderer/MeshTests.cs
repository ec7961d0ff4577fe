/*
 * Loads a mesh file through MeshManager and checks what it exposes: submeshes, bounds, merged
 * geometry, animations, skeleton, per-object animation states and material overrides, tangent
 * building and disposal. The second test clones vertex data, writes through a locked hardware
 * buffer and checks that the copy and the source stay apart. It then checks vertex declaration
 * editing and index data cloning.
 */
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class MeshTests
	{
		[Fact]
		public void MeshLoadsWithSubMeshesGeometryAnimationsAndSkeleton()
		{
			using( new RendererRun() )
			{
				Mesh mesh = MeshManager.Instance.Load( "Models/Box.mesh" );
				// Lookup ignores case, so the differently cased path returns the same mesh.
				Assert.Same( mesh, MeshManager.Instance.Load( "MODELS/box.mesh" ) );
				Assert.Equal( 2, mesh.SubMeshes.Count );
				Assert.Equal( "Walls", mesh.SubMeshes[ 1 ].MaterialName );
				Assert.Equal( new Bounds( new Vec3( 0, 0, -1 ), new Vec3( 3, 1, 0 ) ), mesh.Bounds );

				Vec3[] positions;
				int[] indices;
				// The geometry comes back as 7 positions and 9 indices, three triangles, and the
				// last triangle reuses positions 5 and 4.
				mesh.GetSomeGeometry( out positions, out indices );
				Assert.Equal( 7, positions.Length );
				Assert.Equal( new Vec3( 3, 1, -1 ), positions[ 6 ] );
				Assert.Equal( new[] { 0, 1, 2, 3, 4, 5, 5, 4, 6 }, indices );

				Assert.Equal( "Wave", mesh.GetAnimation( "Wave" ).Name );
				Assert.Equal( 2, mesh.GetAnimation( "Wave" ).Length );
				Assert.Equal( new[] { "Root", "Arm" }, mesh.Skeleton.Bones.ConvertAll( b => b.Name ).ToArray() );
				Assert.Same( mesh.Skeleton.GetBone( "Root" ), mesh.Skeleton.GetBone( "Arm" ).Parent );

				MeshObject meshObject = SceneManager.Instance.CreateMeshObject( "Models/Box.mesh" );
				MeshObject.AnimationState walk = meshObject.GetAnimationState( "Walk" );
				// With Loop on, time wraps around instead of growing past the animation's length.
				walk.AddTime( 2 );
				Assert.Equal( .5f, walk.TimePosition, 4 );
				walk.Loop = false;
				// With Loop off, advancing past the end makes HasEnded true.
				walk.AddTime( 2 );
				Assert.True( walk.HasEnded() );
				Assert.NotNull( meshObject.GetAnimationState( "Wave" ) );
				Assert.Equal( "Arm", meshObject.Skeleton.Bones[ 1 ].Name );

				// The override applies to the object only; the submesh it came from keeps
				// BaseWhite.
				meshObject.SubObjects[ 0 ].MaterialName = "Walls";
				Assert.Equal( "Walls", meshObject.SubObjects[ 0 ].MaterialName );
				Assert.Equal( "BaseWhite", mesh.SubMeshes[ 0 ].MaterialName );
				meshObject.Dispose();

				// Tangents are added to submesh 1's own vertex data, while the shared vertex data
				// gets no tangent element (-1).
				mesh.BuildTangentVectors();
				VertexData walls = mesh.SubMeshes[ 1 ].VertexData;
				VertexElement tangent = walls.VertexDeclaration.Elements[ walls.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Tangent ) ];
				unsafe
				{
					// Lock yields raw floats, and the first three hold the first vertex's tangent.
					float* p = (float*)walls.VertexBufferBinding.GetBuffer( tangent.Source ).Lock( HardwareBuffer.LockOptions.ReadOnly );
					Assert.Equal( new Vec3( 1, 0, 0 ), new Vec3( p[ 0 ], p[ 1 ], p[ 2 ] ) );
				}
				Assert.Equal( -1, mesh.SharedVertexData.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Tangent ) );

				mesh.Dispose();
				// After Dispose the manager no longer holds the mesh, and loading a file that does
				// not exist returns null.
				Assert.False( MeshManager.Instance.Exists( "Models/Box.mesh" ) );
				Assert.Null( MeshManager.Instance.Load( "Models/Missing.mesh" ) );
			}
		}

		[Fact]
		public void VertexAndIndexDataRoundTripThroughBuffers()
		{
			using( new RendererRun() )
			{
				VertexData source = MeshManager.Instance.Load( "Models/Box.mesh" ).SubMeshes[ 1 ].VertexData;
				// Clone(true) gives the copy its own buffer contents, as the later check on the
				// source shows.
				VertexData copy = source.Clone( true );
				Assert.Equal( 4, copy.VertexCount );
				// Lowering the copy's count leaves the source at 4.
				copy.VertexCount = 3;
				Assert.Equal( 3, copy.VertexCount );
				Assert.Equal( 4, source.VertexCount );

				HardwareVertexBuffer buffer = copy.VertexBufferBinding.GetBuffer( 0 );
				// 32 bytes make 8 floats per vertex, so p[8] is the first float of vertex 1, its
				// position x, which reads back as 7.
				Assert.Equal( 32, buffer.VertexSizeInBytes );
				unsafe
				{
					float* p = (float*)buffer.Lock( HardwareBuffer.LockOptions.Normal );
					p[ 8 ] = 7;
					buffer.Unlock();
				}
				List<Vec3> positions = null;
				copy.GetSomeGeometry( ref positions );
				Assert.Equal( new Vec3( 7, 0, 0 ), positions[ 1 ] );
				source.GetSomeGeometry( ref positions );
				Assert.Equal( new Vec3( 3, 0, 0 ), positions[ 1 ] );

				VertexDeclaration declaration = copy.VertexDeclaration;
				// An element on source 2 becomes the fourth element, at index 3, and raises
				// GetMaxSource to 2.
				declaration.AddElement( 2, 0, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, 1 );
				Assert.Equal( 4, declaration.Elements.Length );
				Assert.Equal( 3, declaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, 1 ) );
				Assert.Equal( 2, declaration.GetMaxSource() );
				copy.Dispose();

				// Start 0 and count 3 take the whole array, and Clone(true) keeps the values.
				IndexData indices = IndexData.CreateFromArray( new[] { 5, 7, 3 }, 0, 3, false );
				Assert.Equal( new[] { 5, 7, 3 }, indices.Clone( true ).GetIndices() );
			}
		}
	}
}
