using System;
using System.IO;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.UISystem;

namespace Game
{
	/// <summary>
	/// The shortest application: the engine's frame-rate text and performance counters, the map
	/// (walked with the arrow keys) and the UI (the declaration file named on the command line,
	/// else Gui/Main.gui), which nothing else starts.
	/// </summary>
	public class GameApp : EngineApp
	{
		/// <summary>The map shown: the one named on the command line, else the one Data ships.</summary>
		public string MapName = "Maps/Demo/Map.map";

		protected override bool OnCreate()
		{
			ShowFPS = true;
			Tick += MoveCamera;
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
			// A map that does not load has logged its error; the program goes on without it.
			MapSystemWorld.MapLoad( MapName );
			return true;
		}

		protected override void OnDestroy()
		{
			MapSystemWorld.MapDestroy();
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

		/// <summary>Up and Down walk the camera forward and back, Left and Right turn it.</summary>
		void MoveCamera( float delta )
		{
			Camera camera = RendererWorld.Instance.DefaultCamera;
			float turn = ( IsKeyPressed( Keys.Left ) ? 90 : 0 ) - ( IsKeyPressed( Keys.Right ) ? 90 : 0 );
			float walk = ( IsKeyPressed( Keys.Up ) ? 4 : 0 ) - ( IsKeyPressed( Keys.Down ) ? 4 : 0 );
			camera.Position += camera.Direction * walk * delta;
			if( turn != 0 )
				camera.Direction = new Angles( 0, 0, turn * delta ).ToQuat() * camera.Direction;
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
			GameApp app = new GameApp();
			// A .gui file on the command line is the UI to show; another name is the map.
			string mapName = Array.Find( args, delegate( string arg ) { return !arg.EndsWith( ".gui", StringComparison.OrdinalIgnoreCase ); } );
			if( mapName != null )
				app.MapName = mapName;
			if( EngineApp.Init( app ) )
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
