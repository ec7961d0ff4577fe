namespace Engine
{
	/// <summary>
	/// The renderer additions that EngineApp starts after the renderer; they hold the application
	/// time for time-driven effects. No addition needs more in a managed build, so Init always
	/// succeeds, and Shutdown is harmless when Init never ran.
	/// </summary>
	public static class RendererAddition
	{
		static float time;

		public static bool Init( bool editorMode )
		{
			time = 0;
			return true;
		}

		public static void Shutdown()
		{
			time = 0;
		}

		public static float Time
		{
			get { return time; }
			set { time = value; }
		}
	}
}
