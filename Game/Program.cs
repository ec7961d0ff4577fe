using System;
using System.IO;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	/// <summary>
	/// The shortest application: the engine's frame-rate text and performance counters, which
	/// nothing else starts, and the map, walked with the arrow keys.
	/// </summary>
	public class GameApp : EngineApp
	{
		/// <summary>The map shown: the one named on the command line, else the one Data ships.</summary>
		public string MapName = "Maps/Demo/Map.map";

		protected override bool OnCreate()
		{
			ShowFPS = true;
			Tick += MoveCamera;
			return base.OnCreate() && MapSystemWorld.MapLoad( MapName );
		}

		protected override void OnDestroy()
		{
			MapSystemWorld.MapDestroy();
			base.OnDestroy();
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
			PerfomanceCounter.DoRenderUI( renderer );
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
			if( args.Length != 0 )
				app.MapName = args[ 0 ];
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
