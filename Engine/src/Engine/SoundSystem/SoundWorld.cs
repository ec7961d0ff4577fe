using System;
using System.IO;
using System.Reflection;
using Engine.MathEx;

namespace Engine.SoundSystem
{
	/// <summary>
	/// Reads sound data for a data buffer sound: fills up to <paramref name="length"/> bytes at
	/// <paramref name="buffer"/> and returns the number of bytes written.
	/// </summary>
	public delegate int DataReadDelegate( IntPtr buffer, int length );

	/// <summary>
	/// The sound system. A backend derives from it; <see cref="Init"/> starts the named one or,
	/// when there is none or it fails, the silent backend, so <see cref="Instance"/> is set after
	/// Init.
	/// </summary>
	public abstract partial class SoundWorld
	{
		static SoundWorld instance;
		ChannelGroup masterChannelGroup = new ChannelGroup();

		public static SoundWorld Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// <paramref name="name"/> is the file name of a backend assembly beside the program; its
		/// first non-abstract SoundWorld class is started. Returns false when the named backend
		/// could not be started and the silent one was taken instead.
		/// </summary>
		public static bool Init( string name, IntPtr window, int maxReal2DChannels, int maxReal3DChannels )
		{
			Shutdown();

			if( !string.IsNullOrEmpty( name ) )
			{
				try
				{
					Assembly assembly = Assembly.LoadFrom( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, name ) );
					foreach( Type type in assembly.GetTypes() )
					{
						if( !type.IsSubclassOf( typeof( SoundWorld ) ) || type.IsAbstract )
							continue;
						SoundWorld world = (SoundWorld)Activator.CreateInstance( type, true );
						if( world.InitLibrary( window, 0, 0 ) )
						{
							instance = world;
							return true;
						}
						break;
					}
					Log.Warning( "SoundWorld: \"{0}\" has no sound system that starts.", name );
				}
				catch( Exception e )
				{
					Log.Warning( "SoundWorld: Cannot load \"{0}\": {1}", name, e.Message );
				}
			}

			instance = new StubAudio.SilentSoundWorld();
			instance.InitLibrary( window, 0, 0 );
			return string.IsNullOrEmpty( name );
		}

		/// <summary>
		/// Stops the running backend; does nothing when none runs.
		/// </summary>
		public static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownLibrary();
				instance = null;
			}
		}

		public void Update( float time )
		{
			UpdateLibrary();
		}

		public ChannelGroup MasterChannelGroup
		{
			get { return masterChannelGroup; }
		}

		public ChannelGroup CreateChannelGroup()
		{
			return new ChannelGroup();
		}

		protected abstract bool InitLibrary( IntPtr window, int outputDevice, int latency );
		protected abstract void ShutdownLibrary();
		protected abstract void UpdateLibrary();
		protected abstract void OnSet3DSettings( float dopplerFactor, float rolloffFactor );
		protected abstract void OnSetListener( Vec3 position, Vec3 forward, Vec3 up, Vec3 velocity );

		public abstract Sound SoundCreateDataBuffer( SoundMode mode, int frequency, int channels, int capacityInBytes,
			DataReadDelegate dataReadEvent );

		/// <summary>
		/// Creates a sound from a file of the virtual file system; null when it cannot be loaded.
		/// </summary>
		public abstract Sound SoundCreate( string name, SoundMode mode );

		public VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float volume )
		{
			return SoundPlay( sound, group, volume, false );
		}

		/// <summary>
		/// Plays the sound in the group; a channel started paused is heard once it is unpaused.
		/// </summary>
		public abstract VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float volume, bool paused );

		public abstract bool RecordStart( Sound sound );
		public abstract void RecordStop();
		public abstract bool IsRecording();
		public abstract string[] RecordDrivers { get; }
		public abstract int RecordDriver { get; set; }
		public abstract string DriverName { get; }
	}
}
