using System;
using System.IO;
using Engine;
using Engine.FileSystem;
using Engine.Renderer;

namespace Game
{
	/// <summary>
	/// The shortest application: the engine's frame-rate text and performance counters, which
	/// nothing else starts.
	/// </summary>
	public class GameApp : EngineApp
	{
		protected override bool OnCreate()
		{
			ShowFPS = true;
			return base.OnCreate();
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
