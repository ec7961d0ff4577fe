using System;
using System.IO;
using System.Windows.Forms;
using EditorBase;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace EditorExample
{
	/// <summary>
	/// The engine side of the editor: the view's input, tick and render calls go to the gizmo;
	/// a left click the gizmo does not take selects the object under the cursor.
	/// </summary>
	class EditorApp : EngineApp
	{
		public MainForm MainForm;

		protected override bool OnCreate()
		{
			return base.OnCreate() && ControlsWorld.Init();
		}

		protected override void OnDestroy()
		{
			ControlsWorld.Shutdown();
			base.OnDestroy();
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			Gizmo.Instance.OnTick( delta );
		}

		protected override void OnRender()
		{
			base.OnRender();
			Gizmo.Instance.OnRender();
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );
			Gizmo.Instance.OnRenderUI();
		}

		protected override bool OnKeyDown( KeyEventArgs e )
		{
			return Gizmo.Instance.OnKeyDown( e ) || base.OnKeyDown( e );
		}

		protected override bool OnKeyUp( KeyEventArgs e )
		{
			return Gizmo.Instance.OnKeyUp( e ) || base.OnKeyUp( e );
		}

		protected override bool OnMouseDown( MouseButtons button )
		{
			// The view takes the keys (Esc) once it is clicked.
			WindowControl.Focus();
			if( Gizmo.Instance.OnMouseDown( button ) )
				return true;
			if( button == MouseButtons.Left )
				MainForm.SelectObject( MainForm.GetObjectUnderCursor() );
			return base.OnMouseDown( button );
		}

		protected override bool OnMouseUp( MouseButtons button )
		{
			return Gizmo.Instance.OnMouseUp( button ) || base.OnMouseUp( button );
		}

		protected override bool OnMouseDoubleClick( MouseButtons button )
		{
			return Gizmo.Instance.OnMouseDoubleClick( button ) || base.OnMouseDoubleClick( button );
		}

		protected override void OnMouseMove( Vec2 mouse )
		{
			base.OnMouseMove( mouse );
			Gizmo.Instance.OnMouseMove( mouse );
		}
	}

	static class Program
	{
		[STAThread]
		static int Main()
		{
			if( !VirtualFileSystem.Init( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" ) ) )
				return 1;

			EngineApp.ConfigName = "Editor.config";
			int result = 1;
			Gizmo.Init( new EditorGizmo() );
			EditorApp app = new EditorApp();
			// A failed Init has already shut the application down.
			if( EngineApp.Init( app ) )
			{
				using( MainForm form = new MainForm() )
				{
					app.MainForm = form;
					app.ParentWindowControl = form.View;
					form.Show();
					if( app.Create() )
					{
						form.CreateScene();
						// The window's messages come last, so that a closed window is not drawn.
						while( form.Created )
						{
							app.DoTick();
							app.RenderScene();
							Application.DoEvents();
						}
						result = 0;
					}
				}
				EngineApp.Shutdown();
			}
			Gizmo.Shutdown();

			VirtualFileSystem.Shutdown();
			return result;
		}
	}
}
