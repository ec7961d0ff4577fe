using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Tests.UI;
using Xunit;

namespace Tests.Video
{
	/// <summary>
	/// The video box of the shipped UI declaration, as the started program shows it, and video
	/// boxes added to its screen control manager.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class VideoBoxTests
	{
		// One frame of the program: the manager's tick plays the clip, its UI pass uploads and draws
		// the picture; the picture's texture is the one drawn at the clip's texture size.
		static byte[] Frame( GameRun run )
		{
			run.Manager.DoTick( .1f );
			GuiRenderer renderer = run.App.ScreenGuiRenderer;
			run.Manager.DoRenderUI( renderer );
			HardwarePixelBuffer buffer = renderer.actions.Last( a => a.texture != null && a.texture.Size == new Vec2i( 128, 64 ) ).texture.GetBuffer();
			byte[] pixels = new byte[ buffer.GetSizeInBytes() ];
			Marshal.Copy( buffer.Lock( HardwareBuffer.LockOptions.ReadOnly ), pixels, 0, pixels.Length );
			buffer.Unlock();
			return pixels;
		}

		[Fact]
		public void ShippedVideoBoxPlaysPausesEndsLoopsAndReloads()
		{
			using( GameRun run = new GameRun() )
			{
				// declared before the window had a manager, the clip loads on the first tick
				EVideoBox box = run.Find<EVideoBox>();
				byte[] first = Frame( run );
				Assert.True( box.IsLoaded() );
				Assert.Equal( new Vec2i( 80, 64 ), box.VideoSize );
				byte[] second = Frame( run );
				Assert.NotEqual( first, second );

				box.Pause = true;
				Assert.Equal( second, Frame( run ) );
				Assert.Equal( second, Frame( run ) );
				box.Pause = false;
				Assert.NotEqual( second, Frame( run ) );

				box.Loop = false;
				for( int n = 0; n < 40; n++ )
					Frame( run );
				Assert.True( box.IsEndOfFile() );
				box.Reload();
				Assert.False( box.IsEndOfFile() );
				Assert.Equal( first, Frame( run ) );

				for( int n = 0; n < 40; n++ )
					Frame( run );
				box.Loop = true;
				Frame( run );
				Assert.False( box.IsEndOfFile() );
				Assert.Equal( first, Frame( run ) );
			}
		}

		[Fact]
		public void MissingOrNotOggFilesLogAWarningUnlessAskedNotTo()
		{
			string data = Path.Combine( Path.GetTempPath(), "videobox_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( data );
			File.WriteAllText( Path.Combine( data, "Text.ogv" ), new string( 'x', 10000 ) );
			TextWriter console = Console.Out;
			try
			{
				using( GameRun run = new GameRun( data ) )
				{
					foreach( string fileName in new[] { "Missing.ogv", "Text.ogv" } )
					{
						foreach( bool quiet in new[] { false, true } )
						{
							StringWriter output = new StringWriter();
							Console.SetOut( output );
							EVideoBox box = new EVideoBox();
							box.NoLogErrorAtLoading = quiet;
							run.Manager.Controls.Add( box );
							box.FileName = fileName;
							Console.SetOut( console );
							Assert.False( box.IsLoaded() );
							Assert.Equal( !quiet, output.ToString().Contains( "Warning: " ) );
						}
					}
				}
			}
			finally
			{
				Console.SetOut( console );
				Directory.Delete( data, true );
			}
		}
	}
}
