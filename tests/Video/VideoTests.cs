using System;
using System.IO;
using System.Runtime.InteropServices;
using Audio.OggPlayback;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Game;
using TheoraVideo;
using Xunit;

namespace Tests.Video
{
	/// <summary>
	/// Plays the shipped clip (Data/TestPattern.ogv: 80x60 colour bars at 10 frames a second,
	/// 3 seconds, with a mono tone) through the player, decoder and audio output as EVideoBox joins
	/// them, inside a started application.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class VideoTests : IDisposable
	{
		readonly string directory = Path.Combine( Path.GetTempPath(), "video_" + Guid.NewGuid().ToString( "N" ) );
		OggStreamPlayer player;

		public VideoTests()
		{
			Directory.CreateDirectory( directory );
			File.Copy( Path.Combine( Path.GetDirectoryName( typeof( VideoTests ).Assembly.Location ), "Data", "TestPattern.ogv" ),
				Path.Combine( directory, "TestPattern.ogv" ) );
			VirtualFileSystem.Init( directory );
			EngineApp.ConfigName = Path.Combine( directory, "App.config" );
			Assert.True( EngineApp.Init( new GameApp() ) );
			Assert.True( EngineApp.Instance.Create() );
		}

		public void Dispose()
		{
			if( player != null )
				player.Dispose();
			EngineApp.Shutdown();
			EngineApp.ConfigName = null;
			VirtualFileSystem.Shutdown();
			Directory.Delete( directory, true );
		}

		// As EVideoBox.InternalLoad creates the player; a failed one is disposed too.
		void Load( string fileName )
		{
			player = new OggStreamPlayer();
			player.Initialize( VirtualFile.Open( fileName ), new TheoraVideoTexture(), new VideoLoadOptions(), false );
		}

		TheoraVideoTexture Video
		{
			get { return (TheoraVideoTexture)player.Decoder; }
		}

		// One tick of EVideoBox: OnTick updates the player, OnRenderUI uploads the picture.
		void Tick( float delta )
		{
			player.Update( delta );
			Video.UpdateTexture();
		}

		byte[] Pixels()
		{
			HardwarePixelBuffer buffer = Video.GetTexture().GetBuffer();
			byte[] pixels = new byte[ buffer.GetSizeInBytes() ];
			Marshal.Copy( buffer.Lock( HardwareBuffer.LockOptions.ReadOnly ), pixels, 0, pixels.Length );
			buffer.Unlock();
			return pixels;
		}

		// Initialize readies the decoder (InitDecoder, once called as InitializeDecoder), so frames
		// decode.
		[Fact]
		public void EachFramesPictureReachesTheTexture()
		{
			Load( "TestPattern.ogv" );
			Tick( 0.1f );
			byte[] first = Pixels();
			// The bars of row 20 (cyan, magenta, blue, yellow, green, red) as B, G, R, as ffmpeg
			// decodes the clip into BGRA.
			int[] columns = { 14, 24, 34, 44, 54, 64 };
			byte[,] colours = { { 255, 255, 1 }, { 254, 0, 255 }, { 255, 0, 0 }, { 0, 252, 254 }, { 0, 255, 0 }, { 0, 0, 255 } };
			for( int n = 0; n < columns.Length; n++ )
			{
				int offset = ( 20 * 128 + columns[ n ] ) * 4;
				for( int c = 0; c < 3; c++ )
					Assert.InRange( first[ offset + c ], colours[ n, c ] - 8, colours[ n, c ] + 8 );
				Assert.Equal( 255, first[ offset + 3 ] );
			}

			Tick( 0.1f );
			byte[] second = Pixels();
			Assert.NotEqual( first, second );
			Tick( 0.1f );
			Assert.NotEqual( second, Pixels() );
		}

		// GetSize was named GetTime and hid the decoder's time.
		[Fact]
		public void VideoSizeIsTheEncodedSizeAndTimeIsTheFrameTime()
		{
			Load( "TestPattern.ogv" );
			Assert.Equal( new Vec2i( 80, 64 ), Video.GetSize() );
			Assert.Equal( new Vec2i( 128, 64 ), Video.GetTexture().Size );
			for( int n = 0; n < 10; n++ )
				Tick( 0.1f );
			Assert.InRange( Video.GetTime(), 0.95f, 1.15f );
		}

		// With no sound really playing, the video is the clock; the audio stream reaches the output,
		// whose samples are decoded up to the video's time and dropped.
		[Fact]
		public void AudioIsDecodedAndDroppedWhileTheVideoDrivesTheClock()
		{
			Load( "TestPattern.ogv" );
			Assert.False( player.Output.IsSoundRealPlaying() );
			for( int n = 0; n < 10; n++ )
				Tick( 0.1f );
			Assert.Equal( 1.0f, player.CurrentTime, 3 );
			while( player.Output.FillPcmBuffer() )
			{
			}
			Assert.InRange( player.Output.GetPlaybackTime(), 0.8f, 1.2f );
			Assert.Equal( 0, player.Output.BufferWritePosition );
		}

		// An output whose sound plays, filled by the test as the sound system would fill it.
		class PlayingOutput : VorbisStreamBase
		{
			public volatile bool Playing;

			public override void StartAudioStream()
			{
			}

			public override bool IsSoundRealPlaying()
			{
				return Playing;
			}
		}

		// With the sound ahead of the picture, a tick of no time cannot close the gap and returns.
		[Fact]
		public void ZeroStepWhileTheSoundLeadsReturns()
		{
			PlayingOutput output = new PlayingOutput();
			player = new OggStreamPlayer();
			player.Initialize( VirtualFile.Open( "TestPattern.ogv" ), new TheoraVideoTexture(), output, false );
			for( int n = 0; n < 5; n++ )
				Tick( 0.1f );
			output.Playing = true;
			while( output.FillPcmBuffer() && !output.IsBufferFull() )
			{
			}
			Assert.True( output.GetPlaybackTime() > player.CurrentTime + 0.4f, output.GetPlaybackTime().ToString() );

			System.Threading.Thread update = new System.Threading.Thread( () => player.Update( 0 ) );
			update.Start();
			bool returned = update.Join( 3000 );
			output.Playing = false;
			update.Join();
			Assert.True( returned );
		}

		[Fact]
		public void PausingFreezesThePicture()
		{
			Load( "TestPattern.ogv" );
			Tick( 0.1f );
			player.SetPaused( true );
			byte[] paused = Pixels();
			float time = player.CurrentTime;
			for( int n = 0; n < 5; n++ )
				Tick( 0.1f );
			Assert.Equal( paused, Pixels() );
			Assert.Equal( time, player.CurrentTime );

			player.SetPaused( false );
			Tick( 0.1f );
			Assert.NotEqual( paused, Pixels() );
		}

		[Fact]
		public void PlayingReachesTheEndOfTheStream()
		{
			Load( "TestPattern.ogv" );
			int ticks = 0;
			while( !player.EndOfStream && ticks < 100 )
			{
				Tick( 0.1f );
				ticks++;
			}
			Assert.True( player.EndOfStream );
			Assert.InRange( player.CurrentTime, 2.5f, 3.5f );
		}

		[Fact]
		public void AFileThatIsNotOggFailsToLoad()
		{
			File.WriteAllText( Path.Combine( directory, "Text.ogv" ), new string( 'x', 10000 ) );
			Assert.Throws<Exception>( () => Load( "Text.ogv" ) );
		}
	}
}
