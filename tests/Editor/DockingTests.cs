/*
 * Exercises the editor's docking and control code on real WinForms windows: a themed DockPanel
 * holding a document and the output pane, the caption's buttons, the repeating ImageButton and
 * ByteColor arithmetic. Pump runs the message loop for a set time so layout, painting and timers
 * take effect. Click and the F4 step call protected handlers by reflection, so nothing depends on
 * the window having focus, and PressButton exposes ImageButton's protected mouse handlers so a
 * press and a release can be made separately.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Controls;
using EditorBase;
using EditorBase.Docking;
using EditorExample;
using Engine.MathEx;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Tests.Editor
{
	class PressButton : ImageButton
	{
		public void Press() { OnMouseDown( new MouseEventArgs( MouseButtons.Left, 1, 5, 5, 0 ) ); }
		public void Release() { OnMouseUp( new MouseEventArgs( MouseButtons.Left, 1, 5, 5, 0 ) ); }
	}

	[Collection( "VirtualFileSystem" )]
	public class DockingTests
	{
		/// <summary>
		/// Sleeps 10 ms between DoEvents calls, so a wait of 800 ms gives the message loop roughly
		/// 80 turns in which timer ticks are handled.
		/// </summary>
		static void Pump( int milliseconds )
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds( milliseconds );
			while( DateTime.UtcNow < end )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
		}

		// Clicks as the button's own handler does, whether or not the window can take focus yet.
		static void Click( Control button )
		{
			// Control.OnClick is protected, so it is looked up as a non-public instance method and
			// invoked on the button.
			typeof( Control ).GetMethod( "OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance )
				.Invoke( button, new object[] { EventArgs.Empty } );
		}

		[Fact]
		public void PanesAreDrawnByTheEditorStripsAndCaptionAndTheOutputPrintsAndHides()
		{
			using( Form form = new Form() )
			{
				form.ClientSize = new Size( 600, 400 );
				DockPanel dockPanel = new DockPanel();
				dockPanel.Dock = DockStyle.Fill;
				// EditorTheme is built around the theme the panel has after ApplySchema.
				DockingExtender.ApplySchema( dockPanel );
				dockPanel.Theme = new EditorTheme( dockPanel.Theme );
				form.Controls.Add( dockPanel );
				DockContent view = new DockContent();
				view.Text = "View";
				view.Show( dockPanel, DockState.Document );
				OutputForm output = new OutputForm();
				output.Show( dockPanel, DockState.DockBottom );
				form.Show();
				// Lets the form lay out and show the panes before their controls are inspected.
				Pump( 200 );

				output.Print( "one" );
				output.Print( "two" );
				// Each Print ends its text with a line break, so two prints leave a third, empty
				// line.
				Assert.Equal( new[] { "one", "two", "" }, output.RichTextBox.Lines );
				output.Clear();
				Assert.Equal( "", output.RichTextBox.Text );

				Assert.IsType<DockPaneStrip>( view.Pane.TabStripControl );
				DockPaneCaption caption = output.Pane.Controls.OfType<DockPaneCaption>().Single();
				// The caption sits behind no other window and is painted in a caption colour.
				using( Bitmap bitmap = new Bitmap( caption.Width, caption.Height ) )
				{
					caption.DrawToBitmap( bitmap, new Rectangle( 0, 0, caption.Width, caption.Height ) );
					Color color = bitmap.GetPixel( 1, 1 );
					Assert.Contains( color.ToArgb(), new[] { SystemColors.ActiveCaption.ToArgb(), SystemColors.InactiveCaption.ToArgb() } );
				}

				// The caption's buttons: auto hide puts the pane on the panel's strip, close hides it.
				ImageButton[] buttons = caption.Controls.OfType<ImageButton>().ToArray();
				Click( buttons[ 0 ] );
				Assert.Equal( DockState.DockBottomAutoHide, output.DockState );
				Assert.Single( dockPanel.Controls.OfType<AutoHideStrip>() );
				// After the pane is docked back its caption is looked up again, and that caption's
				// second button closes it.
				output.Show( dockPanel, DockState.DockBottom );
				caption = output.Pane.Controls.OfType<DockPaneCaption>().Single();
				Click( caption.Controls.OfType<ImageButton>().ToArray()[ 1 ] );
				Assert.True( output.IsHidden, "close" );

				// F4 in the output text hides the pane.
				output.Show( dockPanel, DockState.DockBottom );
				// OnKeyDown is protected as well; it is invoked on the output's RichTextBox, where
				// F4 is handled.
				typeof( Control ).GetMethod( "OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance )
					.Invoke( output.RichTextBox, new object[] { new KeyEventArgs( Keys.F4 ) } );
				Assert.True( output.IsHidden, "F4" );
			}
		}

		[Fact]
		public void HeldButtonRepeatsItsClickAfterSetDisabledState()
		{
			using( Form form = new Form() )
			{
				PressButton button = new PressButton();
				form.Controls.Add( button );
				form.Show();
				int clicks = 0;
				button.Click += delegate { clicks++; };
				button.Press();
				button.Release();
				Assert.Equal( 0, clicks );
				button.PerformClick();
				Assert.Equal( 1, clicks );

				// After SetDisabledState(true) the press itself clicks at once, taking the count
				// from 1 to 2.
				button.SetDisabledState( true );
				button.Press();
				Assert.Equal( 2, clicks );
				// Then after 500 ms, and every 100 ms after that.
				Pump( 800 );
				// Repeats at 500, 600, 700 and 800 ms add at most 4 to the 2 already counted,
				// giving 6; the range 4 to 7 leaves room for timer slack either way.
				Assert.InRange( clicks, 4, 7 );
				button.Release();
				int released = clicks;
				Pump( 300 );
				// Once released, no more repeats arrive over 300 ms.
				Assert.Equal( released, clicks );

				// Switched back, a press clicks no more.
				button.SetDisabledState( false );
				button.Press();
				Assert.Equal( released, clicks );
				button.Release();
			}
		}

		[Fact]
		public void ByteColorConvertsAndAddsWithSaturationAndResourcesAnswer()
		{
			// Each channel is clamped to 0..1 and scaled by 255 with the fraction dropped: 1.5
			// gives 255, .5 gives 127 (127.5 truncated), -1 gives 0.
			ByteColor color = ByteColor.FromColorValue( new ColorValue( 1.5f, .5f, -1, 1 ) );
			Assert.Equal( new byte[] { 255, 127, 0, 255 }, new[] { color.Red, color.Green, color.Blue, color.Alpha } );
			// Addition saturates per channel: 127 + 200 = 327 is held at 255, and 0 + 3 = 3.
			ByteColor sum = color + new ByteColor( 10, 200, 3 );
			Assert.Equal( new byte[] { 255, 255, 3, 255 }, new[] { sum.Red, sum.Green, sum.Blue, sum.Alpha } );
			// ARGB packs alpha, red, green and blue from the high byte down: FF, FF, FF, 03.
			Assert.Equal( 0xFFFFFF03u, sum.ToARGB() );
			Assert.Equal( 127, ByteColor.FromColorValueWithoutSaturate( new ColorValue( .5f, .5f, .5f, .5f ) ).Alpha );

			// An unknown image name gives null rather than throwing.
			Assert.Null( DefaultResourceTypeImages.GetByName( "NoSuchImage" ) );
			Assert.Equal( new Size( 32, 32 ), EditorBase.Properties.Resources.move32.Size );
		}
	}
}
