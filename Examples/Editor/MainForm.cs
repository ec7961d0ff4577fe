using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EditorBase;
using EditorBase.Docking;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;
using WeifenLuo.WinFormsUI.Docking;

namespace EditorExample
{
	/// <summary>
	/// DockPanelSuite 3 shows no content under its built-in theme. This theme takes that theme's
	/// windows, splitters and indicators, and the strips and caption that DockingExtender put in.
	/// </summary>
	public class EditorTheme : ThemeBase
	{
		public EditorTheme( ThemeBase defaults )
		{
			DockPanelExtender from = defaults.Extender;
			Extender.AutoHideStripFactory = from.AutoHideStripFactory;
			Extender.AutoHideWindowFactory = from.AutoHideWindowFactory;
			Extender.DockIndicatorFactory = from.DockIndicatorFactory;
			Extender.DockOutlineFactory = from.DockOutlineFactory;
			Extender.DockPaneCaptionFactory = from.DockPaneCaptionFactory;
			Extender.DockPaneSplitterControlFactory = from.DockPaneSplitterControlFactory;
			Extender.DockPaneStripFactory = from.DockPaneStripFactory;
			Extender.DockWindowFactory = from.DockWindowFactory;
			Extender.PaneIndicatorFactory = from.PaneIndicatorFactory;
			Extender.PanelIndicatorFactory = from.PanelIndicatorFactory;
			Extender.WindowSplitterControlFactory = from.WindowSplitterControlFactory;
		}
	}

	/// <summary>
	/// The editor window: menu, tool strip, and a dock panel with the engine's view and the output
	/// pane. Gizmo edits are printed to the output pane.
	/// </summary>
	class MainForm : Form
	{
		DockPanel dockPanel = new DockPanel();
		OutputForm output = new OutputForm();
		DockContent view = new DockContent();
		DockContent properties = new DockContent();
		PropertyGrid propertyGrid = new PropertyGrid();
		Dictionary<Gizmo.Modes, ToolStripButton> modeButtons = new Dictionary<Gizmo.Modes, ToolStripButton>();
		ToolStripButton localButton;
		List<NodeObject> objects = new List<NodeObject>();
		ResourceType meshType = new ResourceType( "Mesh", new string[] { "mesh" }, new Bitmap( 16, 16 ) );
		string chosenMesh;

		public MainForm()
		{
			Text = "Editor Example";
			ClientSize = new Size( 1000, 700 );
			ResourceTypeManager.Instance.Register( meshType );

			dockPanel.Dock = DockStyle.Fill;
			dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
			// The schema goes into the built-in theme's extender first, so that the new theme takes
			// the editor's strips and caption from the start.
			DockingExtender.ApplySchema( dockPanel );
			dockPanel.Theme = new EditorTheme( dockPanel.Theme );
			Controls.Add( dockPanel );

			ToolStrip toolStrip = new ToolStrip();
			foreach( Gizmo.Modes mode in new Gizmo.Modes[] { Gizmo.Modes.None, Gizmo.Modes.Position, Gizmo.Modes.Rotation, Gizmo.Modes.Scale } )
			{
				Gizmo.Modes buttonMode = mode;
				ToolStripButton button = new ToolStripButton( mode == Gizmo.Modes.None ? "Select" : mode == Gizmo.Modes.Position ? "Move" :
					mode == Gizmo.Modes.Rotation ? "Rotate" : "Scale" );
				button.Click += delegate { Gizmo.Instance.Mode = buttonMode; };
				toolStrip.Items.Add( button );
				modeButtons[ mode ] = button;
			}
			localButton = new ToolStripButton( "Local" );
			localButton.Click += delegate
			{
				Gizmo.Instance.TransformMode = Gizmo.Instance.TransformMode == Gizmo.TransformModes.Local ?
					Gizmo.TransformModes.World : Gizmo.TransformModes.Local;
			};
			toolStrip.Items.Add( localButton );
			Controls.Add( toolStrip );

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem( "File" );
			file.DropDownItems.Add( "Exit", null, delegate { Close(); } );
			ToolStripMenuItem edit = new ToolStripMenuItem( "Edit" );
			edit.DropDownItems.Add( "Rename...", null, delegate { RenameSelected(); } );
			edit.DropDownItems.Add( "Choose Mesh...", null, delegate { ChooseMesh(); } );
			ToolStripMenuItem viewMenu = new ToolStripMenuItem( "View" );
			// Docked again at the bottom: the built-in theme's auto-hide window does not lay out a
			// pane that slides out.
			viewMenu.DropDownItems.Add( "Output", null, delegate { output.Show( dockPanel, DockState.DockBottom ); } );
			ToolStripMenuItem tools = new ToolStripMenuItem( "Tools" );
			tools.DropDownItems.Add( "Options...", null, delegate { ShowOptions(); } );
			menu.Items.AddRange( new ToolStripItem[] { file, edit, viewMenu, tools } );
			MainMenuStrip = menu;
			Controls.Add( menu );

			view.Text = "View";
			view.CloseButtonVisible = false;
			view.Show( dockPanel, DockState.Document );
			output.Show( dockPanel, DockState.DockBottom );

			// A PropertyGrid on a UI text box, so that the font picker, scale value editor and text
			// editor of the UI part open from it; the text box comes with the scene.
			properties.Text = "Properties";
			properties.CloseButtonVisible = false;
			propertyGrid.Dock = DockStyle.Fill;
			properties.Controls.Add( propertyGrid );
			properties.Show( dockPanel, DockState.DockRight );

			Gizmo gizmo = Gizmo.Instance;
			gizmo.PickObjectByCursor += delegate( out GizmoObject obj )
			{
				// Only a selected object under the cursor starts a drag; a click on another one
				// selects it.
				obj = GetObjectUnderCursor();
				if( obj != null && !gizmo.Objects.Contains( obj ) )
					obj = null;
			};
			gizmo.BeginModify += delegate { output.Print( "Begin " + gizmo.Mode ); };
			gizmo.CommitModify += delegate { PrintSelection( "Commit " + gizmo.Mode ); };
			// The gizmo puts the objects back after it raises CancelModify, so they are printed
			// after that.
			gizmo.CancelModify += delegate { BeginInvoke( (MethodInvoker)delegate { PrintSelection( "Cancel " + gizmo.Mode ); } ); };
			gizmo.ModeChanged += delegate { UpdateButtons(); };
			gizmo.Mode = Gizmo.Modes.Position;
			UpdateButtons();
		}

		/// <summary>
		/// The control that the engine's window goes into.
		/// </summary>
		public Control View
		{
			get { return view; }
		}

		/// <summary>
		/// Three meshes 1.5 units wide, 10 units in front of the camera, which looks down -Z from
		/// the origin: the scale of GizmoConfig's snap steps. They stand off its axes, so that the
		/// gizmo's planes through them are seen at an angle. The middle one is selected.
		/// </summary>
		public void CreateScene()
		{
			RendererWorld.Instance.DefaultCamera.NearClipDistance = .1f;
			objects.Add( new NodeObject( "Box", "Models/Box.mesh", new Vec3( -3.5f, -1.5f, -10 ) ) );
			objects.Add( new NodeObject( "Wedge", "Models/Wedge.mesh", new Vec3( .5f, -1.5f, -10 ) ) );
			objects.Add( new NodeObject( "Crate", "Models/Box.mesh", new Vec3( 4, -1.5f, -10 ) ) );
			SelectObject( objects[ 1 ] );

			// The text box lies in a window control, which the scale value editor converts through.
			EControl window = new EControl();
			ETextBox textBox = new ETextBox();
			textBox.Text = "Text box";
			window.Controls.Add( textBox );
			propertyGrid.SelectedObject = textBox;
		}

		public NodeObject GetObjectUnderCursor()
		{
			Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay( EngineApp.Instance.MousePosition );
			foreach( NodeObject obj in objects )
			{
				if( new Box( obj.Node.GetWorldBounds() ).RayIntersection( ray ) )
					return obj;
			}
			return null;
		}

		/// <summary>
		/// Selects only this object, or nothing for null.
		/// </summary>
		public void SelectObject( NodeObject obj )
		{
			Gizmo.Instance.Objects.Clear();
			if( obj != null )
				Gizmo.Instance.Objects.Add( obj );
			PrintSelection( "Selected" );
		}

		void PrintSelection( string title )
		{
			output.Print( title + ( Gizmo.Instance.Objects.Count == 0 ? ": nothing" : "" ) );
			foreach( GizmoObject obj in Gizmo.Instance.Objects )
				output.Print( "  " + obj );
		}

		void UpdateButtons()
		{
			foreach( KeyValuePair<Gizmo.Modes, ToolStripButton> pair in modeButtons )
				pair.Value.Checked = Gizmo.Instance.Mode == pair.Key;
			localButton.Checked = Gizmo.Instance.TransformMode == Gizmo.TransformModes.Local;
		}

		void ShowOptions()
		{
			using( OptionsDialog dialog = new OptionsDialog() )
			{
				dialog.AddLeaf( new SnapOptionsLeaf(), true );
				if( dialog.ShowDialog( this ) == DialogResult.OK )
					output.Print( string.Format( "Snap: move {0} {1}, rotate {2} {3}, scale {4} {5}", GizmoConfig.snapMove, GizmoConfig.snapMoveValue,
						GizmoConfig.snapRotate, GizmoConfig.snapRotateValue, GizmoConfig.snapScale, GizmoConfig.snapScaleValue ) );
			}
		}

		void RenameSelected()
		{
			if( Gizmo.Instance.Objects.Count != 1 )
			{
				output.Print( "Select one object to rename." );
				return;
			}
			NodeObject obj = (NodeObject)Gizmo.Instance.Objects[ 0 ];
			using( OKCancelTextBoxDialog dialog = new OKCancelTextBoxDialog( obj.Name, "Name:", "Rename",
				delegate( string text ) { return text.Trim() != ""; } ) )
			{
				if( dialog.ShowDialog( this ) == DialogResult.OK )
				{
					output.Print( string.Format( "Renamed {0} to {1}", obj.Name, dialog.TextBoxText ) );
					obj.Name = dialog.TextBoxText;
				}
			}
		}

		void ChooseMesh()
		{
			using( ChooseResourceForm dialog = new ChooseResourceForm( meshType, true, null, chosenMesh ) )
			{
				// Mono's TreeView forgets its selection when its window goes, so the path is read
				// as the dialog closes.
				string path = null;
				dialog.FormClosed += delegate
				{
					if( dialog.DialogResult == DialogResult.OK )
						path = dialog.FilePath;
				};
				if( dialog.ShowDialog( this ) == DialogResult.OK )
				{
					chosenMesh = path;
					output.Print( "Chosen mesh: \"" + chosenMesh + "\"" );
				}
			}
		}
	}
}
