/*
 * A screen-space ControlManager kept as a single static instance. Init creates it, Shutdown clears
 * it, and Instance returns it, or null outside that span. Sounds play as plain 2D sounds.
 */
using System.Diagnostics;
using Engine.SoundSystem;

namespace Engine.UISystem
{
	/// <summary>
	/// The control manager in screen.
	/// </summary>
	public class ScreenControlManager : ControlManager
	{
		static ScreenControlManager instance;

		public static void Init()
		{
			// Calling Init twice without Shutdown in between fails this assertion.
			Trace.Assert( instance == null );

			instance = new ScreenControlManager();
		}

		public static void Shutdown()
		{
			instance = null;
		}

		public static ControlManager Instance
		{
			get { return instance; }
		}

		public override void PlaySound( string name )
		{
			// A null or empty name, or a sound that cannot be created, plays nothing.
			if( string.IsNullOrEmpty( name ) )
				return;

			Sound sound = SoundWorld.Instance.SoundCreate( name, SoundMode.Mode2D );
			if( sound == null )
				return;

			SoundWorld.Instance.SoundPlay( sound, EngineApp.Instance.DefaultSoundChannelGroup, .5f );
		}

		public override string ToString()
		{
			return StringHelpers.DecodeBase64Unicode( "UwBjAHIAZQBlAG4AQwBvAG4AdAByAG8AbABNAGEAbgBhAGcAZQByAA==" );
		}
	}
}
