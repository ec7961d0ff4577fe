namespace Engine.PhysicsSystem
{
	/// <summary>
	/// The physics world. No physics library runs in this build, so no shape kind that needs one,
	/// such as the height field, is supported.
	/// </summary>
	public class PhysicsWorld
	{
		static readonly PhysicsWorld instance = new PhysicsWorld();

		public static PhysicsWorld Instance
		{
			get { return instance; }
		}

		public bool IsHeightFieldShapeSupported
		{
			get { return false; }
		}
	}
}
