namespace Engine
{
	/// <summary>
	/// Base of the plug-in class that EngineApp creates from the assembly named in the engine
	/// definitions file. The plug-in must derive from it directly and have a public parameterless
	/// constructor.
	/// </summary>
	public abstract class EngineInitialization
	{
		/// <summary>
		/// Runs once during EngineApp.Create, after the renderer and sound start; false stops the
		/// start.
		/// </summary>
		protected internal abstract bool OnInit();
	}
}
