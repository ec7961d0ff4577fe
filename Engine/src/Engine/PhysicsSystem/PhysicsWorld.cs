using Engine.MathEx;

namespace Engine.PhysicsSystem
{
	/// <summary>
	/// The physics world over the physics engine's scene (stubs/Physics stands in for the engine).
	/// </summary>
	public class PhysicsWorld
	{
		static readonly PhysicsWorld instance = new PhysicsWorld();

		internal readonly Physics.Scene scene = new Physics.Scene();

		public static PhysicsWorld Instance
		{
			get { return instance; }
		}

		public bool IsHeightFieldShapeSupported
		{
			get { return scene.HeightFieldShapes; }
		}

		/// <summary>A static body at the position, without shapes.</summary>
		internal Physics.Body CreateBody( Vec3 position )
		{
			Physics.Body body = new Physics.Body();
			body.Position = position;
			scene.Bodies.Add( body );
			return body;
		}

		internal void DestroyBody( Physics.Body body )
		{
			scene.Bodies.Remove( body );
		}
	}
}
