/*
 * Tests the engine's Config attribute binding and SoundWorld's backend loading. TestConfig marks
 * one public and one private static field with a block path and a key; Config.Init fills them from
 * the file, Save writes them back while keeping blocks no field binds, and a malformed file makes
 * Init fail and leaves the file as written. TestSoundWorld is a backend in this test assembly
 * whose overrides do nothing but record created sound modes and the last channel played;
 * SoundWorld.Init is given this assembly's file name to find it, and falls back to a silent
 * backend when the named file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Engine.MathEx;
using Engine.SoundSystem;
using Xunit;

namespace Tests.Engine
{
	static class TestConfig
	{
		/// <summary>
		/// "Test/Inner" names a block nested inside Test, as in the file text the load test writes.
		/// </summary>
		[Config( "Test/Inner", "count" )]
		public static int count = 1;
		/// <summary>
		/// The field is private; the load test reads it through Angle and expects 30 degrees from
		/// "angle = 30".
		/// </summary>
		[Config( "Test", "angle" )]
		static Degree angle = new Degree( 5 );

		public static Degree Angle
		{
			get { return angle; }
			set { angle = value; }
		}
	}

	// A sound system backend as a backend assembly holds one.
	class TestSoundWorld : SoundWorld
	{
		protected override bool InitLibrary( IntPtr window, int outputDevice, int latency ) { return true; }
		protected override void ShutdownLibrary() { }
		protected override void UpdateLibrary() { }
		protected override void OnSet3DSettings( float dopplerFactor, float rolloffFactor ) { }
		protected override void OnSetListener( Vec3 position, Vec3 forward, Vec3 up, Vec3 velocity ) { }
		public override Sound SoundCreateDataBuffer( SoundMode mode, int frequency, int channels, int capacityInBytes, DataReadDelegate dataReadEvent ) { return null; }
		public List<SoundMode> Created = new List<SoundMode>();
		public VirtualChannel Channel;
		/// <summary>
		/// Returns a fresh Sound for every name and keeps only the mode.
		/// </summary>
		public override Sound SoundCreate( string name, SoundMode mode ) { Created.Add( mode ); return new Sound(); }
		public override VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float volume, bool paused )
		{
			Channel = new VirtualChannel();
			Channel.Pause = paused;
			return Channel;
		}
		public override bool RecordStart( Sound sound ) { return false; }
		public override void RecordStop() { }
		public override bool IsRecording() { return false; }
		public override string[] RecordDrivers { get { return new string[ 0 ]; } }
		public override int RecordDriver { get { return -1; } set { } }
		public override string DriverName { get { return "Test"; } }
	}

	public class ConfigTests : IDisposable
	{
		/// <summary>
		/// A folder named by a fresh GUID per test instance, so the two tests never share a file;
		/// Dispose removes the whole folder.
		/// </summary>
		readonly string fileName = Path.Combine( Path.GetTempPath(), "config_" + Guid.NewGuid().ToString( "N" ), "App.config" );

		public void Dispose()
		{
			Directory.Delete( Path.GetDirectoryName( fileName ), true );
		}

		[Fact]
		public void LoadsAndSavesConfigMembers()
		{
			Directory.CreateDirectory( Path.GetDirectoryName( fileName ) );
			File.WriteAllText( fileName, "Test\n{\n\tangle = 30\n\tInner\n\t{\n\t\tcount = 7\n\t}\n}\nOther\n{\n\tkept = 1\n}\n" );
			Config config = new Config();
			Assert.True( config.Init( fileName ) );
			Assert.Equal( 7, TestConfig.count );
			Assert.Equal( new Degree( 30 ), TestConfig.Angle );

			TestConfig.count = 9;
			config.Save();
			// Reset before reloading, so the 9 read back can only come from the saved file.
			TestConfig.count = 1;
			Assert.True( new Config().Init( fileName ) );
			Assert.Equal( 9, TestConfig.count );
			// The Other block, which no field binds, survives the save.
			Assert.Contains( "kept", File.ReadAllText( fileName ) );
		}

		[Fact]
		public void MalformedFileFailsAndIsNotOverwritten()
		{
			Directory.CreateDirectory( Path.GetDirectoryName( fileName ) );
			File.WriteAllText( fileName, "Test\n{\n" );
			Config config = new Config();
			Assert.False( config.Init( fileName ) );
			// After a failed Init, Save leaves the file exactly as written.
			config.Save();
			Assert.Equal( "Test\n{\n", File.ReadAllText( fileName ) );
		}
	}

	[Collection( "VirtualFileSystem" )]
	public class SoundWorldTests
	{
		[Fact]
		public void InitStartsTheNamedBackendOrFallsBackToSilence()
		{
			Assert.True( SoundWorld.Init( Path.GetFileName( typeof( TestSoundWorld ).Assembly.Location ), IntPtr.Zero, 16, 16 ) );
			Assert.IsType<TestSoundWorld>( SoundWorld.Instance );

			// A missing backend makes Init return false yet still leaves an instance, the silent
			// one.
			Assert.False( SoundWorld.Init( "Missing.dll", IntPtr.Zero, 16, 16 ) );
			Assert.Equal( "StubAudio.SilentSoundWorld", SoundWorld.Instance.GetType().FullName );

			ChannelGroup group = SoundWorld.Instance.CreateChannelGroup();
			SoundWorld.Instance.MasterChannelGroup.AddGroup( group );
			// Pausing the master group pauses a group added under it.
			SoundWorld.Instance.MasterChannelGroup.Pause = true;
			Assert.True( group.Pause );

			SoundWorld.Shutdown();
			Assert.Null( SoundWorld.Instance );
			// A second Shutdown with no instance left must not throw.
			SoundWorld.Shutdown();
		}
	}
}
