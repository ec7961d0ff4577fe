/*
 * A SoundWorld that produces no audio: library startup always reports success, while shutdown,
 * update, 3D settings and listener calls do nothing. Recording is never available. Creating a
 * sound only checks whether the named file exists. Playing returns a bare VirtualChannel with the
 * requested pause state, so engine code that tracks channels keeps working.
 */
namespace StubAudio
{
	using Engine;
	using Engine.MathEx;
	using Engine.SoundSystem;
	using System;
	using System.Runtime.CompilerServices;

	internal class SilentSoundWorld : SoundWorld
	{
		protected override bool InitLibrary(IntPtr window, int outputDevice, int latency)
		{
			return true;
		}

		protected override void ShutdownLibrary()
		{
		}

		protected override void UpdateLibrary()
		{
		}

		protected override void OnSet3DSettings( float dopplerFactor, float rolloffFactor )
		{
		}

		protected override void OnSetListener( Vec3 position, Vec3 forward, Vec3 up, Vec3 velocity )
		{
		}

		/// <summary>
		/// Data-buffer sounds are not supported: callers get null, and dataReadEvent is never
		/// stored or called here.
		/// </summary>
		public override Sound SoundCreateDataBuffer(SoundMode mode, int frequency, int channels, int capacityInBytes, DataReadDelegate dataReadEvent)
		{
			return null;
		}

		public override bool RecordStart(Sound sound)
		{
			return false;
		}

		public override void RecordStop()
		{
		}

		public override bool IsRecording()
		{
			return false;
		}

		public override string[] RecordDrivers
		{
			get
			{
				return new string[0];
			}
		}

		public override int RecordDriver
		{
			get
			{
				// -1 means no record driver is selected, which matches the empty RecordDrivers
				// list; the setter ignores assignments.
				return -1;
			}
			set
			{
			}
		}

		public override string DriverName
		{
			get
			{
				return StringTransforms.DecodeBase64Unicode( "TgBVAEwATAA=" );
			}
		}

		public override Sound SoundCreate( string name, SoundMode mode )
		{
			// Nothing is loaded, but a missing file gives null as it does with a real backend.
			return Engine.FileSystem.VirtualFile.Exists( name ) ? new Sound() : null;
		}

		public override VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float volume, bool paused )
		{
			// The channel keeps its position, velocity and pause state; nothing is heard.
			VirtualChannel channel = new VirtualChannel();
			channel.Pause = paused;
			return channel;
		}
	}
}
