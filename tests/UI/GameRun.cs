using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.UISystem;
using Game;
using Xunit;

namespace Tests.UI
{
	/// <summary>
	/// The program's GameApp started as Program.Main starts it, over a data folder (the one the
	/// program ships, unless another is given); its screen control manager is driven as GameApp
	/// drives it.
	/// </summary>
	public class GameRun : IDisposable
	{
		public static readonly string ShippedData = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" );
		public readonly GameApp App = new GameApp();
		readonly string configDirectory = Path.Combine( Path.GetTempPath(), "ui_" + Guid.NewGuid().ToString( "N" ) );

		public GameRun( string data = null )
		{
			Directory.CreateDirectory( configDirectory );
			VirtualFileSystem.Init( data ?? ShippedData );
			EngineApp.ConfigName = Path.Combine( configDirectory, "Game.config" );
			Assert.True( EngineApp.Init( App ) );
			Assert.True( App.Create() );
		}

		public void Dispose()
		{
			EngineApp.Shutdown();
			EngineApp.ConfigName = null;
			VirtualFileSystem.Shutdown();
			Directory.Delete( configDirectory, true );
		}

		public ControlManager Manager
		{
			get { return ScreenControlManager.Instance; }
		}

		/// <summary>The first control of the type in the shown window.</summary>
		public T Find<T>() where T : EControl
		{
			return Manager.Controls[ 0 ].Controls.OfType<T>().First();
		}

		public void Move( EControl control, float x, float y )
		{
			Manager.DoMouseMove( control.LocalToScreen( new Vec2( x, y ) ) );
		}

		/// <summary>A left click at a point of the control's local space.</summary>
		public void Click( EControl control, float x = .5f, float y = .5f )
		{
			Move( control, x, y );
			Manager.DoMouseDown( MouseButtons.Left );
			Manager.DoMouseUp( MouseButtons.Left );
		}
	}
}
