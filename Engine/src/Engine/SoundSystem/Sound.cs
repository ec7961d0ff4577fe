namespace Engine.SoundSystem
{
	/// <summary>
	/// A sound of a sound system backend; the backend derives from it.
	/// </summary>
	public class Sound
	{
	}
}
