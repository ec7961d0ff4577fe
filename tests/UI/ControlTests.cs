/*
 * Runs the UI system inside the started program that GameRun builds. It checks that the shipped
 * window loads and draws, that bad declarations are logged and skipped, and that check box, combo
 * box, scroll bar, tab control, key focus, sound and 3D-placed controls respond as a user drives
 * them. Input goes through the screen control manager's DoMouseMove, DoMouseDown, DoMouseUp and
 * DoKeyDown. Drawing goes through DoTick, DoRender and DoRenderUI into a GuiRenderer whose
 * recorded actions are read back. KeyControl records each key code it receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;
using Engine.UISystem;
using Tests.Engine;
using Xunit;

namespace Tests.UI
{
	// A control that keeps the keys it is given.
	class KeyControl : EControl
	{
		/// <summary>
		/// Filled in arrival order by OnKeyDown; the key test expects exactly one entry per press
		/// and release pair.
		/// </summary>
		public List<Keys> Keys = new List<Keys>();

		protected internal override bool OnKeyDown( KeyEventArgs e )
		{
			Keys.Add( e.KeyCode );
			return true;
		}
	}

	/// <summary>
	/// xUnit runs the tests of one collection one after another. GameRun sets process-wide state
	/// such as the virtual file system, EngineApp and its config name, and some tests redirect
	/// Console.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class ControlTests
	{
		/// <summary>
		/// Keeps the text of every recorded renderer action that has any, in draw order, so a test
		/// can ask which words reached the screen.
		/// </summary>
		static string[] Texts( GuiRenderer renderer )
		{
			return renderer.actions.Where( a => a.text != null ).Select( a => a.text ).ToArray();
		}

		[Fact]
		public void ShippedDeclarationIsShownAndDrawn()
		{
			using( GameRun run = new GameRun() )
			{
				EControl window = run.Manager.Controls[ 0 ];
				Assert.Equal( "Gui\\Main.gui", window.FileNameDeclared );
				Assert.Equal( new Vec2( 1024, 768 ), ControlsWorld.Instance.ScreenTextureBaseSize );
				// The window's position is in pixels of the 1024x768 base size; 192/1024 = 0.1875
				// and 124/768 ≈ 0.161 are those pixels as screen fractions.
				Assert.Equal( new Vec2( 192f / 1024, 124f / 768 ), window.GetScreenPosition() );
				Assert.NotNull( window.BackTexture );
				Assert.Equal( new[] { "Red", "Green", "Blue" }, run.Find<EComboBox>().Items.ToArray() );
				Assert.NotNull( run.Find<ECheckBox>().CheckedButton );
				Assert.Equal( 10, run.Find<EScrollBar>().ValueRange.Maximum );
				Assert.Equal( 2, run.Find<ETabControl>().PageCount );

				// A tick, a render and the UI pass into the app's screen renderer make one frame,
				// after which the recorded actions are read.
				run.Manager.DoTick( .1f );
				GuiRenderer renderer = run.App.ScreenGuiRenderer;
				run.Manager.DoRender();
				run.Manager.DoRenderUI( renderer );
				string[] texts = Texts( renderer );
				Assert.Contains( "Engine UI", texts );
				Assert.Contains( "[ ] Check box", texts );
				Assert.Contains( "The first page", texts );
				Assert.Contains( "Second", texts );
				// Page 0 is selected after loading, so the second page's text is not drawn,
				// although its tab button label "Second" is.
				Assert.DoesNotContain( "The second page", texts );
				// the cursor is drawn last
				Assert.Equal( "Gui/Cursor.png", renderer.actions.Last().texture.Name );
			}
		}

		[Fact]
		public void MissingOrMalformedDeclarationsAreLoggedAndLeftOut()
		{
			// A unique temporary data folder. Two.gui declares two top-level controls, and
			// Broken.gui stops inside an open brace. Parts.gui mixes a bad Size value, an unknown
			// class, an unknown property slot and one valid ETextBox.
			string data = Path.Combine( Path.GetTempPath(), "gui_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( Path.Combine( data, "Gui" ) );
			File.WriteAllText( Path.Combine( data, "Gui", "Two.gui" ), "EControl\n{\n}\nEControl\n{\n}\n" );
			File.WriteAllText( Path.Combine( data, "Gui", "Broken.gui" ), "EControl\n{\n" );
			File.WriteAllText( Path.Combine( data, "Gui", "Parts.gui" ), "EControl\n{\n\tSize = wrong\n\tText = Kept\n" +
				"\tNoSuchControl\n\t{\n\t}\n\tEButton NoSuchProperty\n\t{\n\t}\n\tETextBox\n\t{\n\t}\n}\n" );
			// Errors are expected on the console, so its writer is swapped for a StringWriter and
			// restored in finally even when an assertion fails.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut( output );
			try
			{
				// the program goes on without the declaration it shows by default
				using( GameRun run = new GameRun( data ) )
				{
					// This folder has no Gui/Main.gui, so the program starts with no window.
					Assert.Equal( 0, run.Manager.Controls.Count );
					Assert.Contains( "Gui/Main.gui", output.ToString() );
					ControlDeclarationManager manager = ControlDeclarationManager.Instance;
					Assert.Null( manager.CreateControl( "Gui/Two.gui" ) );
					// The log gives the path with a backslash, unlike the forward slash passed in.
					Assert.Contains( "Gui\\Two.gui", output.ToString() );
					Assert.Null( manager.CreateControl( "Gui/Broken.gui" ) );
					Assert.Contains( "Broken.gui", output.ToString() );

					// a bad value, an unknown class and an unknown slot are logged and left out
					EControl control = manager.CreateControl( "Gui/Parts.gui" );
					Assert.Equal( "Kept", control.Text );
					// Of the three child declarations, only the ETextBox survives.
					Assert.IsType<ETextBox>( control.Controls.Single() );
					foreach( string name in new[] { "wrong", "NoSuchControl", "NoSuchProperty" } )
						Assert.Contains( name, output.ToString() );
				}
			}
			finally
			{
				Console.SetOut( console );
				Directory.Delete( data, true );
			}
		}

		[Fact]
		public void CheckBoxClickTogglesItAndRaisesCheckedChange()
		{
			using( GameRun run = new GameRun() )
			{
				ECheckBox checkBox = run.Find<ECheckBox>();
				int changes = 0;
				checkBox.CheckedChange += delegate( ECheckBox sender ) { changes++; };
				// Each click toggles the state and raises CheckedChange once, so two clicks leave
				// it unchecked with a count of 2.
				run.Click( checkBox );
				Assert.True( checkBox.Checked );
				Assert.True( checkBox.CheckedButton.Visible );
				Assert.False( checkBox.UncheckedButton.Visible );
				run.Click( checkBox );
				Assert.False( checkBox.Checked );
				Assert.Equal( 2, changes );
				// a press that is released outside is no click
				run.Move( checkBox, .5f, .5f );
				run.Manager.DoMouseDown( MouseButtons.Left );
				// y = 3 is three heights below the box's top, outside it.
				run.Move( checkBox, .5f, 3 );
				run.Manager.DoMouseUp( MouseButtons.Left );
				Assert.False( checkBox.Checked );
			}
		}

		[Fact]
		public void ComboBoxListOpensSelectsAndCloses()
		{
			using( GameRun run = new GameRun() )
			{
				EComboBox comboBox = run.Find<EComboBox>();
				List<object> selected = new List<object>();
				comboBox.SelectedIndexChange += delegate( EComboBox sender ) { selected.Add( sender.SelectedItem ); };

				// Opening the list also sets Capture, which the later outside click and the move
				// must clear.
				run.Click( comboBox.DownButton );
				Assert.True( comboBox.DownListControl.Visible );
				Assert.True( comboBox.Capture );
				// the second item of three in the list under the combo box
				run.Click( comboBox.DownListControl, .5f, .5f );
				Assert.Equal( new object[] { "Green" }, selected );
				Assert.Equal( "Green", comboBox.Text );
				Assert.Equal( "Green", comboBox.ItemButton.Text );
				Assert.False( comboBox.DownListControl.Visible );

				run.Click( comboBox.DownButton );
				Assert.True( comboBox.DownListControl.Visible );
				// y = 8 is eight combo-box heights below its top, a point the test expects to be
				// outside the list; a click there closes the list and releases capture.
				run.Click( comboBox, .5f, 8 );
				Assert.False( comboBox.DownListControl.Visible );
				Assert.False( comboBox.Capture );

				// a list that is open when the combo box moves is closed
				run.Click( comboBox.DownButton );
				// A Texture-type value is in pixels of the 1024x768 base size; the list is only
				// expected to close after the next tick.
				comboBox.Position = new EControl.ScaleValue( EControl.ScaleType.Texture, new Vec2( 400, 60 ) );
				run.Manager.DoTick( .1f );
				Assert.False( comboBox.DownListControl.Visible );
				Assert.False( comboBox.Capture );
			}
		}

		[Fact]
		public void ScrollBarDragSetsValueWithinRange()
		{
			using( GameRun run = new GameRun() )
			{
				EScrollBar scrollBar = run.Find<EScrollBar>();
				List<float> values = new List<float>();
				scrollBar.ValueChange += delegate( EScrollBar sender ) { values.Add( sender.Value ); };
				// Pressing on the bar's centre starts a drag with the value still 0; the range
				// runs to the maximum of 10 checked at load.
				run.Move( scrollBar.BarControl, .5f, .5f );
				run.Manager.DoMouseDown( MouseButtons.Left );
				Assert.Equal( 0, scrollBar.Value, 3 );
				// The pointer at the track's middle maps to half the range, 5, and the bar is then
				// centred under it.
				run.Move( scrollBar, .5f, .5f );
				Assert.Equal( 5, scrollBar.Value, 3 );
				Rect bar = scrollBar.BarControl.GetScreenRectangle();
				Assert.Equal( .5f, scrollBar.ScreenToLocal( ( bar.LeftTop + bar.RightBottom ) / 2 ).X, 4 );
				// x = 3 lies past the track's end, so the value clamps to the maximum, 10.
				run.Move( scrollBar, 3, 7 );
				Assert.Equal( 10, scrollBar.Value );
				run.Manager.DoMouseUp( MouseButtons.Left );
				// After release, movement no longer drags; three ValueChange events are expected
				// for the whole drag.
				run.Move( scrollBar, .2f, .5f );
				Assert.Equal( 10, scrollBar.Value );
				Assert.Equal( 3, values.Count );
			}
		}

		[Fact]
		public void TabPageButtonShowsOnlyItsPage()
		{
			using( GameRun run = new GameRun() )
			{
				ETabControl tabControl = run.Find<ETabControl>();
				run.Manager.DoTick( .1f );
				Assert.Equal( 0, tabControl.SelectedIndex );
				int changes = 0;
				tabControl.SelectedIndexChange += delegate( ETabControl sender ) { changes++; };
				EButton second = tabControl.Controls.OfType<EButton>().Single( b => b.Text == "Second" );
				// buttons stand at the position plus n times the offset of 120 pixels
				Assert.Equal( 120f / 1024, second.GetScreenPosition().X - tabControl.GetScreenPosition().X, 4 );

				run.Click( second );
				Assert.Equal( 1, tabControl.SelectedIndex );
				Assert.Equal( 1, changes );
				Assert.True( tabControl.Page1.Visible );
				Assert.False( tabControl.Page0.Visible );
				Assert.True( second.Active );
				Assert.False( second.Enable );

				// an index past the slots is refused at once and not stored
				Assert.ThrowsAny<Exception>( () => tabControl.SelectedIndex = 25 );
				Assert.Equal( 1, tabControl.SelectedIndex );
			}
		}

		[Fact]
		public void KeysReachTheFocusedControl()
		{
			using( GameRun run = new GameRun() )
			{
				KeyControl control = new KeyControl();
				// A Local size is a fraction of the parent, here a tenth of the screen manager in
				// each direction.
				control.Size = new EControl.ScaleValue( EControl.ScaleType.Local, new Vec2( .1f, .1f ) );
				run.Manager.Controls.Add( control );
				// The app window is focused before keys are sent to it; a press and release of 'a'
				// must yield a single Keys.A.
				X11.Focus( (Form)run.App.WindowControl );

				run.Click( control );
				Assert.True( run.Manager.IsControlFocused() );
				X11.Send( run.App.WindowControl, 2, 'a' );
				X11.Send( run.App.WindowControl, 3, 'a' );
				Assert.Equal( new[] { Keys.A }, control.Keys.ToArray() );

				// a click outside any control takes the focus away
				run.Click( run.Manager, .95f, .95f );
				Assert.False( run.Manager.IsControlFocused() );
				// With nothing focused, DoKeyDown reports the key unhandled and KeyControl records
				// nothing more.
				Assert.False( run.Manager.DoKeyDown( new KeyEventArgs( Keys.B ) ) );
				Assert.Single( control.Keys );

				// a detached focused control is dropped
				run.Click( control );
				// The control is removed while still focused; the next key must not reach it, and
				// the focus is cleared.
				run.Manager.Controls.Remove( control );
				Assert.False( run.Manager.DoKeyDown( new KeyEventArgs( Keys.C ) ) );
				Assert.False( run.Manager.IsControlFocused() );
			}
		}

		[Fact]
		public void ComboBoxSelectionFollowsItsItem()
		{
			EComboBox comboBox = new EComboBox();
			foreach( string item in new[] { "A", "B", "C" } )
				comboBox.Items.Add( item );
			// Selection follows the item, not the index. "C" at 2 moves to 3 when "Z" is inserted
			// first, then to 2 and 1 as "A" and "Z" are removed.
			comboBox.SelectedIndex = 2;
			comboBox.Items.Insert( 0, "Z" );
			Assert.Equal( "C", comboBox.SelectedItem );
			comboBox.Items.RemoveAt( 1 );
			comboBox.Items.RemoveAt( 0 );
			Assert.Equal( 1, comboBox.SelectedIndex );
			Assert.Equal( "C", comboBox.SelectedItem );
		}

		[Fact]
		public void PlaySoundGoesThroughTheSoundWorldAndIn3dControlsAreDrawn()
		{
			using( GameRun run = new GameRun() )
			{
				// Init is given the file name of the assembly holding TestSoundWorld, whose
				// instance the next line casts to.
				Assert.True( SoundWorld.Init( Path.GetFileName( typeof( TestSoundWorld ).Assembly.Location ), IntPtr.Zero, 16, 16 ) );
				TestSoundWorld soundWorld = (TestSoundWorld)SoundWorld.Instance;
				// An empty name creates no sound.
				run.Manager.PlaySound( "" );
				Assert.Empty( soundWorld.Created );
				run.Manager.PlaySound( "Sounds/Click.ogg" );
				// The screen manager creates one 2D sound and leaves its channel unpaused.
				Assert.Equal( new[] { SoundMode.Mode2D }, soundWorld.Created.ToArray() );
				Assert.False( soundWorld.Channel.Pause );

				In3dControlManager manager = new In3dControlManager();
				manager.Position3D = new Vec3( 1, 2, 3 );
				manager.PlaySound( "Sounds/Click.ogg" );
				// The In3dControlManager creates a 3D sound and places its channel at Position3D.
				Assert.Equal( SoundMode.Mode3D, soundWorld.Created[ 1 ] );
				Assert.Equal( new Vec3( 1, 2, 3 ), soundWorld.Channel.Position );
				Assert.False( soundWorld.Channel.Pause );

				ETextBox textBox = new ETextBox();
				textBox.Text = "In the world";
				manager.Controls.Add( textBox );
				using( GuiRenderer renderer = new GuiRenderer( false ) )
				{
					// The manager draws during frame 100. It still counts as rendered at the last
					// frame once frame 101 is rendered, but not after frame 102.
					RendererWorld.Instance._RenderOneFrame( 100 );
					manager.DoRenderUI( renderer );
					Assert.Contains( "In the world", Texts( renderer ) );
					Assert.True( manager.IsRenderedAtLastFrame() );
					RendererWorld.Instance._RenderOneFrame( 101 );
					Assert.True( manager.IsRenderedAtLastFrame() );
					RendererWorld.Instance._RenderOneFrame( 102 );
					Assert.False( manager.IsRenderedAtLastFrame() );
				}
			}
		}
	}
}
