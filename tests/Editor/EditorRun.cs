using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EditorBase;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Tests.Editor
{
	/// <summary>
	/// The host's gizmo: snap steps set by the test.
	/// </summary>
	class TestGizmo : Gizmo
	{
		public float SnapMove, SnapScale;
		public Degree SnapRotate;

		protected override float OnGetSnapMove() { return SnapMove; }
		protected override Degree OnGetSnapRotate() { return SnapRotate; }
		protected override float OnGetSnapScale() { return SnapScale; }
	}

	/// <summary>
	/// A selected object that records the gizmo's hooks.
	/// </summary>
	class TestObject : GizmoObject
	{
		public Vec3 position = new Vec3( 20, -60, -400 ), scale = new Vec3( 1, 1, 1 );
		public Quat rotation = Quat.Identity;
		public List<string> Hooks = new List<string>();

		public override Vec3 Position { get { return position; } set { position = value; } }
		public override Quat Rotation { get { return rotation; } set { rotation = value; } }
		public override Vec3 Scale { get { return scale; } set { scale = value; } }
		public override bool IsAllowMove() { return true; }
		public override bool IsAllowRotate() { return true; }
		public override bool IsAllowScale() { return true; }
		protected internal override void OnBeginModify() { Hooks.Add( "begin" ); }
		protected internal override void OnEndModify() { Hooks.Add( "end" ); }
		protected internal override void OnModifyUpdated() { Hooks.Add( "updated" ); }
	}

	/// <summary>
	/// A data folder for the resource chooser, the engine's window and renderer as the editor
	/// example starts them, and the gizmo with one selected object in front of the camera; the
	/// gizmo's events are logged.
	/// </summary>
	public class EditorRun : IDisposable
	{
		readonly string directory = Path.Combine( Path.GetTempPath(), "editor_" + Guid.NewGuid().ToString( "N" ) );
		internal readonly TestGizmo Gizmo = new TestGizmo();
		internal readonly TestObject Object = new TestObject();
		internal readonly List<string> Events = new List<string>();
		internal EngineApp App = new EngineApp();

		public EditorRun()
		{
			foreach( string file in new[] { "Models/Box.mesh", "Models/Props/Crate.mesh", "Models/Readme.txt", "Materials/Models.material", "Root.mesh" } )
			{
				Directory.CreateDirectory( Path.GetDirectoryName( Path.Combine( directory, file ) ) );
				File.WriteAllText( Path.Combine( directory, file ), "" );
			}
			Directory.CreateDirectory( Path.Combine( directory, "Empty" ) );
			VirtualFileSystem.Init( directory );
			EngineApp.ConfigName = Path.Combine( directory, "Editor.config" );
			EngineApp.Init( App );
			App.Create();

			EditorBase.Gizmo.Init( Gizmo );
			Gizmo.Objects.Add( Object );
			Gizmo.PickObjectByCursor += delegate( out GizmoObject obj ) { obj = PickedObject; };
			Gizmo.BeginModify += delegate { Events.Add( "begin" ); };
			Gizmo.CommitModify += delegate { Events.Add( "commit" ); };
			Gizmo.CancelModify += delegate { Events.Add( "cancel" ); };
		}

		/// <summary>
		/// What the host reports under the cursor.
		/// </summary>
		internal GizmoObject PickedObject;

		public void Dispose()
		{
			EditorBase.Gizmo.Shutdown();
			EngineApp.Shutdown();
			EngineApp.ConfigName = null;
			VirtualFileSystem.Shutdown();
			Directory.Delete( directory, true );
		}

		/// <summary>
		/// Where a point is seen, 0..1.
		/// </summary>
		internal Vec2 Screen( Vec3 point )
		{
			return RendererWorld.Instance.DefaultCamera.ProjectToScreenCoordinates( point );
		}

		/// <summary>
		/// The world length that covers 100 pixels at the object: the gizmo's handle size.
		/// </summary>
		internal float HandleSize()
		{
			Camera camera = RendererWorld.Instance.DefaultCamera;
			Vec2 center = Screen( Object.Position );
			Ray ray = camera.GetCameraToViewportRay( center + new Vec2( 0, 100f / App.VideoMode.Size.Y ) );
			float scale;
			Plane.FromVectors( camera.Up, Vec3.Cross( camera.Direction, camera.Up ), Object.Position ).RayIntersection( ray, out scale );
			return ( ray.GetPointOnRay( scale ) - Object.Position ).Length();
		}

		/// <summary>
		/// Presses the button at a screen point, moves by a pixel offset in two steps and leaves
		/// the button held.
		/// </summary>
		internal bool Press( Vec2 at, MouseButtons button = MouseButtons.Left )
		{
			App.MousePosition = at;
			return Gizmo.OnMouseDown( button );
		}

		internal void MoveBy( Vec2 at, float dx, float dy )
		{
			Vec2 size = new Vec2( App.VideoMode.Size.X, App.VideoMode.Size.Y );
			for( int n = 1; n <= 2; n++ )
			{
				App.MousePosition = at + new Vec2( dx, dy ) * ( n / 2f ) / size;
				Gizmo.OnMouseMove( App.MousePosition );
			}
		}

		internal void Drag( Vec2 at, float dx, float dy )
		{
			Press( at );
			MoveBy( at, dx, dy );
			Gizmo.OnMouseUp( MouseButtons.Left );
		}
	}
}
