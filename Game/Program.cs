using System;
using System.IO;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The shortest application: the engine's frame-rate text and performance counters, and the
	/// UI (the declaration file named on the command line, else Gui/Main.gui), which nothing
	/// else starts.
	/// </summary>
	public class GameApp : EngineApp
	{
		protected override bool OnCreate()
		{
			ShowFPS = true;
			if( !base.OnCreate() || !ControlsWorld.Init() )
				return false;
			ScreenControlManager.Init();
			ScreenControlManager.Instance.DefaultCursor = "Gui/Cursor.png";

			string fileName = Array.Find( Environment.GetCommandLineArgs(), delegate( string arg )
				{ return arg.EndsWith( ".gui", StringComparison.OrdinalIgnoreCase ); } ) ?? "Gui/Main.gui";
			EControl control = ControlDeclarationManager.Instance.CreateControl( fileName );
			if( control != null )
				ScreenControlManager.Instance.Controls.Add( control );
			else
				Log.Error( "GameApp: Cannot show the UI declaration \"{0}\".", fileName );
			return true;
		}

		protected override void OnDestroy()
		{
			ScreenControlManager.Shutdown();
			ControlsWorld.Shutdown();
			base.OnDestroy();
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );
			ScreenControlManager.Instance.DoTick( delta );
		}

		protected override void OnRender()
		{
			base.OnRender();
			ScreenControlManager.Instance.DoRender();
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );
			ScreenControlManager.Instance.DoRenderUI( renderer );
			PerfomanceCounter.DoRenderUI( renderer );
		}

		protected override bool OnKeyDown( KeyEventArgs e )
		{
			return ScreenControlManager.Instance.DoKeyDown( e ) || base.OnKeyDown( e );
		}

		protected override bool OnKeyPress( KeyPressEventArgs e )
		{
			return ScreenControlManager.Instance.DoKeyPress( e ) || base.OnKeyPress( e );
		}

		protected override bool OnKeyUp( KeyEventArgs e )
		{
			return ScreenControlManager.Instance.DoKeyUp( e ) || base.OnKeyUp( e );
		}

		protected override bool OnMouseDown( MouseButtons button )
		{
			return ScreenControlManager.Instance.DoMouseDown( button ) || base.OnMouseDown( button );
		}

		protected override bool OnMouseUp( MouseButtons button )
		{
			return ScreenControlManager.Instance.DoMouseUp( button ) || base.OnMouseUp( button );
		}

		protected override bool OnMouseDoubleClick( MouseButtons button )
		{
			return ScreenControlManager.Instance.DoMouseDoubleClick( button ) || base.OnMouseDoubleClick( button );
		}

		protected override void OnMouseMove( Vec2 mouse )
		{
			base.OnMouseMove( mouse );
			ScreenControlManager.Instance.DoMouseMove( mouse );
		}

		protected override bool OnMouseWheel( int delta )
		{
			return ScreenControlManager.Instance.DoMouseWheel( delta ) || base.OnMouseWheel( delta );
		}
	}

	static class Program
	{
		[STAThread]
		static int Main( string[] args )
		{
			if( !VirtualFileSystem.Init( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" ) ) )
				return 1;

			EngineApp.ConfigName = "Game.config";
			int result = 1;
			// A failed Init has already shut the application down.
			if( EngineApp.Init( new GameApp() ) )
			{
				if( EngineApp.Instance.Create() )
					result = EngineApp.Instance.Run();
				EngineApp.Shutdown();
			}

			VirtualFileSystem.Shutdown();
			return result;
		}
	}
}
