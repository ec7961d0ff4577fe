using Engine.MathEx;

namespace Engine.SoundSystem
{
	/// <summary>
	/// A playing sound: its 3D position and velocity and its pause state.
	/// </summary>
	public class VirtualChannel
	{
		Vec3 position;
		Vec3 velocity;
		bool pause;

		public Vec3 Position
		{
			get { return position; }
			set { position = value; }
		}

		public Vec3 Velocity
		{
			get { return velocity; }
			set { velocity = value; }
		}

		public bool Pause
		{
			get { return pause; }
			set { pause = value; }
		}
	}
}
