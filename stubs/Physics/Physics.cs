// A plain stand-in for the physics engine that Engine.PhysicsSystem.PhysicsWorld drives (no physics
// library is in the tree). Its scene holds static bodies; a body holds its collision shapes, and
// each shape keeps what it is given: a height field its grid of heights, a mesh shape its
// triangles. Nothing is simulated and nothing collides.
using System.Collections.Generic;
using Engine.MathEx;

namespace Physics
{
	internal sealed class Scene
	{
		/// <summary>Whether the engine has height-field shapes; without them a terrain is made of mesh shapes.</summary>
		public bool HeightFieldShapes = true;
		public readonly List<Body> Bodies = new List<Body>();
	}

	internal sealed class Body
	{
		public Vec3 Position;
		public readonly List<Shape> Shapes = new List<Shape>();
	}

	internal abstract class Shape
	{
	}

	/// <summary>
	/// A square grid of SampleCount x SampleCount heights above the body's position, row by row from
	/// the grid's minimum corner, SampleSpacing apart.
	/// </summary>
	internal sealed class HeightFieldShape : Shape
	{
		public int SampleCount;
		public float SampleSpacing;
		public float[] Heights;
	}

	/// <summary>Triangles (three indices each) over vertices in the body's space.</summary>
	internal sealed class MeshShape : Shape
	{
		public Vec3[] Vertices;
		public int[] Indices;
	}
}
