/*
 * Drives the editor's modal dialogs from inside their own message loops: ShowWithSteps runs
 * scripted steps on a WinForms timer while ShowDialog blocks, and the tests then read back what
 * each dialog applied or returned. The options dialog, the text-box dialog and the resource
 * chooser are each checked for staying open when something refuses OK and for what they give back.
 * xUnit builds the class once per test, so each test gets a fresh EditorRun, whose temporary
 * folder feeds the chooser, and disposes it afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EditorBase;
using Xunit;

namespace Tests.Editor
{
	/// <summary>
	/// An options page whose OnIsAllowOK answers Allow, which starts false, so OK is refused until
	/// a test sets it.
	/// </summary>
	class RefusingLeaf : OptionsLeaf
	{
		public bool Allow;
		protected internal override bool OnIsAllowOK() { return Allow; }
		public override string ToString() { return "Refusing"; }
	}

	[Collection( "VirtualFileSystem" )]
	public class DialogTests : IDisposable
	{
		/// <summary>
		/// Static, so the Mesh type is registered with the shared ResourceTypeManager once for the
		/// class, not once per test.
		/// </summary>
		static readonly ResourceType meshType = RegisterMeshType();

		static ResourceType RegisterMeshType()
		{
			ResourceType type = new ResourceType( "Mesh", new[] { "mesh" }, new Bitmap( 16, 16 ) );
			ResourceTypeManager.Instance.Register( type );
			return type;
		}

		EditorRun run = new EditorRun();

		public void Dispose()
		{
			run.Dispose();
		}

		/// <summary>
		/// Shows the dialog modally and runs the steps one after another while it is open; a
		/// dialog still open after them is cancelled.
		/// </summary>
		static DialogResult ShowWithSteps( Form dialog, params Action[] steps )
		{
			int next = 0;
			// A WinForms timer: its Tick runs on the UI thread inside the modal loop of
			// ShowDialog, so the steps can touch the dialog's controls directly.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// One step per tick, 100 ms apart, so each step sees the dialog after the previous
				// step's click has been handled; with two steps the dialog is cancelled on the
				// third tick.
				if( next < steps.Length )
					steps[ next++ ]();
				else
				{
					timer.Stop();
					// Setting DialogResult on a modal form closes it and ends ShowDialog, so a
					// dialog that a step left open cannot hang the test.
					if( dialog.Visible )
						dialog.DialogResult = DialogResult.Cancel;
				}
			};
			timer.Start();
			DialogResult result = dialog.ShowDialog();
			timer.Dispose();
			return result;
		}

		/// <summary>
		/// Fails if the dialog's AcceptButton is unset or is not a Button, since the cast is
		/// unchecked.
		/// </summary>
		static void ClickOK( Form dialog )
		{
			( (Button)dialog.AcceptButton ).PerformClick();
		}

		[Fact]
		public void OptionsApplyOnlyWhenEveryLeafAllowsAndTheLastPageComesBack()
		{
			// GizmoConfig's snap values are static and shared with every other test, so they are
			// set to known values here and put back at the end.
			GizmoConfig.snapMoveValue = 1;
			GizmoConfig.snapScaleValue = .1f;
			GizmoOptionsLeaf gizmoLeaf = new GizmoOptionsLeaf();
			// ScaleSnap shows snapScaleValue as a percentage: .1 reads as 10, and the 25 set below
			// is stored as .25.
			Assert.Equal( 10, gizmoLeaf.ScaleSnap );
			EmptyOptionsLeaf general = new EmptyOptionsLeaf( "General" );
			RefusingLeaf refusing = new RefusingLeaf();
			bool stayedOpen = false;
			string selectedAfterRefusal = null;
			using( OptionsDialog dialog = new OptionsDialog() )
			{
				dialog.AddLeaf( general );
				dialog.AddLeaf( refusing, general );
				dialog.AddLeaf( gizmoLeaf, true );
				TreeView tree = dialog.Controls.OfType<TreeView>().Single();
				Assert.NotNull( tree.ImageList.Images[ tree.Nodes[ 1 ].ImageIndex ] );
				// First step: edits the gizmo page and clicks OK, which the refusing page blocks;
				// second step: records that the dialog is still open and which page is shown, lets
				// the refusing page allow and clicks OK again.
				DialogResult result = ShowWithSteps( dialog,
					delegate
					{
						gizmoLeaf.MoveSnap = 2.5f;
						gizmoLeaf.ScaleSnap = 25;
						ClickOK( dialog );
					},
					delegate
					{
						stayedOpen = dialog.Visible;
						selectedAfterRefusal = tree.SelectedNode.Text;
						refusing.Allow = true;
						ClickOK( dialog );
					} );
				Assert.Equal( DialogResult.OK, result );
			}
			Assert.True( stayedOpen );
			Assert.Equal( "General", selectedAfterRefusal );
			Assert.Equal( 2.5f, GizmoConfig.snapMoveValue );
			Assert.Equal( .25f, GizmoConfig.snapScaleValue );

			// The page shown at OK is shown first next time.
			using( OptionsDialog dialog = new OptionsDialog() )
			{
				dialog.AddLeaf( new EmptyOptionsLeaf( "General" ) );
				dialog.AddLeaf( new GizmoOptionsLeaf() );
				string selected = null;
				// Only one step, which reads the selected page; the next tick cancels the dialog.
				ShowWithSteps( dialog, delegate { selected = dialog.Controls.OfType<TreeView>().Single().SelectedNode.Text; } );
				Assert.Equal( "General", selected );
			}
			GizmoConfig.snapMoveValue = 1;
			GizmoConfig.snapScaleValue = .1f;
		}

		[Fact]
		public void TextDialogStaysOpenWhileTheValidatorRefuses()
		{
			// The validator rejects only the empty string; the third argument becomes the window's
			// title, as the last assertion checks.
			using( OKCancelTextBoxDialog dialog = new OKCancelTextBoxDialog( "Box", "Name:", "Rename",
				delegate( string text ) { return text != ""; } ) )
			{
				TextBox textBox = dialog.Controls.OfType<TextBox>().Single();
				bool stayedOpen = false;
				DialogResult result = ShowWithSteps( dialog,
					delegate
					{
						textBox.Text = "";
						ClickOK( dialog );
					},
					delegate
					{
						stayedOpen = dialog.Visible;
						textBox.Text = "Crate";
						ClickOK( dialog );
					} );
				Assert.True( stayedOpen );
				Assert.Equal( DialogResult.OK, result );
				Assert.Equal( "Crate", dialog.TextBoxText );
				Assert.Equal( "Rename", dialog.Text );
			}
		}

		[Fact]
		public void ChooserListsFoldersFirstAndFilesOfTheTypeAndReturnsPaths()
		{
			using( ChooseResourceForm dialog = new ChooseResourceForm( meshType, true, null, null ) )
			{
				TreeView tree = dialog.Controls.OfType<TreeView>().Single();
				// The root and the null entry; the null entry starts selected and gives "".
				Assert.Equal( 2, tree.Nodes.Count );
				Assert.Same( tree.Nodes[ 1 ], tree.SelectedNode );
				Assert.Equal( "", dialog.FilePath );

				// Folders without meshes are left out; folders come before files.
				TreeNode root = tree.Nodes[ 0 ];
				// Of EditorRun's files, Materials and Empty hold no mesh and are dropped, and
				// Readme.txt under Models is not of the type.
				Assert.Equal( new[] { "Models", "Root.mesh" }, root.Nodes.Cast<TreeNode>().Select( n => n.Text ).ToArray() );
				TreeNode models = root.Nodes[ 0 ];
				Assert.Equal( new[] { "Props", "Box.mesh" }, models.Nodes.Cast<TreeNode>().Select( n => n.Text ).ToArray() );
				TreeNode box = models.Nodes[ 1 ];
				Assert.Equal( (int)meshType.Icon.Tag, box.ImageIndex );
				// The two preset images, then the type's icon.
				Assert.Equal( 2, (int)meshType.Icon.Tag );

				tree.SelectedNode = box;
				string path = dialog.FilePath;
				Assert.StartsWith( "Models", path );
				Assert.EndsWith( "Box.mesh", path );
				// Pins the separator to exactly one character without naming it: 6 + 1 + 8 = 15.
				Assert.Equal( "Models".Length + 1 + "Box.mesh".Length, path.Length );
				// CurrentHelperDirectoryName is static, so it is cleared here rather than left for
				// the next chooser and later tests.
				ChooseResourceForm.CurrentHelperDirectoryName = null;

				// The current path is selected and its folders opened when the chooser comes back.
				using( ChooseResourceForm again = new ChooseResourceForm( meshType, false, null, path ) )
				{
					TreeView againTree = again.Controls.OfType<TreeView>().Single();
					Assert.Equal( "Box.mesh", againTree.SelectedNode.Text );
					Assert.True( againTree.SelectedNode.Parent.IsExpanded );
					Assert.Equal( path, again.FilePath );
				}
			}
		}
	}
}
