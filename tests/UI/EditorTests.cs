/*
 * Gives a control property's UITypeEditor the context and editor service a PropertyGrid would, so
 * a test can open the editor, work its drop-down control and read the value it returns.
 * EditProperty looks the property up through TypeDescriptor, checks that the editor is a
 * drop-down, and calls EditValue. The editor's call to DropDownControl runs the test's delegate on
 * the shown control, and whatever the editor then returns is the result. The tests cover the font
 * picker, the ScaleValue editor and the text editor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using Xunit;

namespace Tests.UI
{
	/// <summary>
	/// What a PropertyGrid hands a drop-down editor: the context and the editor service, whose
	/// DropDownControl lets the test work the editing control as a user would.
	/// </summary>
	class EditorHost : ITypeDescriptorContext, IWindowsFormsEditorService
	{
		public object Instance { get; set; }
		public PropertyDescriptor PropertyDescriptor { get; set; }
		/// <summary>
		/// Runs synchronously inside DropDownControl, so the editor reads its control only after
		/// the delegate returns.
		/// </summary>
		public Action<Control> Edit;

		public IContainer Container { get { return null; } }
		public void OnComponentChanged() { }
		/// <summary>
		/// Returning true lets the change proceed, as ITypeDescriptorContext defines it.
		/// </summary>
		public bool OnComponentChanging() { return true; }
		/// <summary>
		/// Only the editor service is offered; any other request gets null.
		/// </summary>
		public object GetService( Type serviceType ) { return serviceType == typeof( IWindowsFormsEditorService ) ? this : null; }
		public void CloseDropDown() { }
		public void DropDownControl( Control control ) { Edit( control ); }
		/// <summary>
		/// Any dialog an editor opens is cancelled.
		/// </summary>
		public DialogResult ShowDialog( Form dialog ) { return DialogResult.Cancel; }

		/// <summary>Edits the property through the editor that a PropertyGrid finds for it.</summary>
		public static object EditProperty( object component, string name, Action<Control> edit )
		{
			EditorHost host = new EditorHost();
			host.Instance = component;
			host.PropertyDescriptor = TypeDescriptor.GetProperties( component )[ name ];
			host.Edit = edit;
			UITypeEditor editor = (UITypeEditor)host.PropertyDescriptor.GetEditor( typeof( UITypeEditor ) );
			// Fails the test if the editor is not a drop-down, since only drop-downs reach
			// DropDownControl.
			Assert.Equal( UITypeEditorEditStyle.DropDown, editor.GetEditStyle( host ) );
			// The property's current value goes in, and the editor's result comes back to the
			// caller.
			return editor.EditValue( host, host, host.PropertyDescriptor.GetValue( component ) );
		}
	}

	[Collection( "VirtualFileSystem" )]
	public class EditorTests
	{
		[Fact]
		public void FontPickerListsTheFontFilesAndReturnsTheChosenFont()
		{
			// Default.fontdef comes from the shipped data. Short.fontdef sits in a subfolder, and
			// the other two files hold only blank lines or only comments.
			string data = Path.Combine( Path.GetTempPath(), "fonts_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( Path.Combine( data, "Fonts", "More" ) );
			File.Copy( Path.Combine( GameRun.ShippedData, "Fonts", "Default.fontdef" ), Path.Combine( data, "Fonts", "Default.fontdef" ) );
			// a one-letter name, blank lines only, comments only
			File.WriteAllText( Path.Combine( data, "Fonts", "More", "Short.fontdef" ), "\n  \nX\n" );
			File.WriteAllText( Path.Combine( data, "Fonts", "Blank.fontdef" ), "\n   \n" );
			File.WriteAllText( Path.Combine( data, "Fonts", "Comments.fontdef" ), "// a font\n  // to come\n" );
			try
			{
				using( GameRun run = new GameRun( data ) )
				{
					ETextBox textBox = new ETextBox();
					string[] names = null;
					textBox.Font = (Font)EditorHost.EditProperty( textBox, "Font", delegate( Control control )
					{
						ComboBox comboBox = control.Controls.OfType<ComboBox>().Single();
						names = comboBox.Items.Cast<string>().ToArray();
						comboBox.SelectedItem = "Default";
						// The text box sets the font's height, read back as 0.05.
						control.Controls.OfType<TextBox>().Single().Text = "0.05";
					} );
					// Sorted because the order is not under test; besides the empty entry, only
					// Default and X are listed.
					Assert.Equal( new[] { "", "Default", "X" }, names.OrderBy( name => name ).ToArray() );
					Assert.Equal( "Default", textBox.Font.Name );
					Assert.Equal( .05f, textBox.Font.Height );

					// the picker starts on the current font; the empty entry is no font
					string shown = null;
					Assert.Null( EditorHost.EditProperty( textBox, "Font", delegate( Control control )
					{
						ComboBox comboBox = control.Controls.OfType<ComboBox>().Single();
						shown = (string)comboBox.SelectedItem;
						// Index 0 is the empty entry, and choosing it returns null.
						comboBox.SelectedIndex = 0;
					} ) );
					Assert.Equal( "Default", shown );
				}
			}
			finally
			{
				Directory.Delete( data, true );
			}
		}

		[Fact]
		public void ScaleValueEditorSwitchesTheTypeAndKeepsThePlacement()
		{
			using( GameRun run = new GameRun() )
			{
				EButton button = run.Find<EButton>();
				Vec2 screen = button.GetScreenPosition();
				EControl.ScaleValue value = (EControl.ScaleValue)EditorHost.EditProperty( button, "Position", delegate( Control control )
				{
					// Switching the type converts the stored value, so the button's screen
					// position holds to five decimals.
					control.Controls.OfType<ComboBox>().Single().SelectedIndex = (int)EControl.ScaleType.Local;
					Assert.Equal( EControl.ScaleType.Local, button.Position.Type );
					Assert.Equal( screen.X, button.GetScreenPosition().X, 5 );
					Assert.Equal( screen.Y, button.GetScreenPosition().Y, 5 );
					// The first text box edits X.
					control.Controls.OfType<TextBox>().First().Text = "0.5";
				} );
				Assert.Equal( EControl.ScaleType.Local, value.Type );
				Assert.Equal( .5f, value.Value.X );
				// Y keeps the converted value, 70/520 ≈ 0.135.
				Assert.Equal( 70f / 520, value.Value.Y, 5 );
				Assert.Equal( .5f, button.Position.Value.X );
			}
		}

		[Fact]
		public void TextEditorReturnsItsText()
		{
			ETextBox textBox = new ETextBox();
			textBox.Text = "One";
			object text = EditorHost.EditProperty( textBox, "Text", delegate( Control control )
			{
				TextBox box = control.Controls.OfType<TextBox>().Single();
				Assert.Equal( "One", box.Text );
				// The line break must come back unchanged.
				box.Text = "One\r\nTwo";
			} );
			Assert.Equal( "One\r\nTwo", text );
		}
	}
}
