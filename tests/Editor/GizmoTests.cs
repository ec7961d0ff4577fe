using System;
using System.Windows.Forms;
using EditorBase;
using Engine.MathEx;
using Engine.Utils;
using Xunit;

namespace Tests.Editor
{
	[Collection( "VirtualFileSystem" )]
	public class GizmoTests : IDisposable
	{
		EditorRun run = new EditorRun();

		public void Dispose()
		{
			run.Dispose();
		}

		Vec2 ScreenAlong( Vec3 axis, float part )
		{
			return run.Screen( run.Object.Position + axis * ( run.HandleSize() * part ) );
		}

		[Fact]
		public void ModeEventsAndActiveSwitch()
		{
			Gizmo gizmo = run.Gizmo;
			int changes = 0;
			gizmo.ModeChanged += delegate { changes++; };
			gizmo.Mode = Gizmo.Modes.Position;
			gizmo.Mode = Gizmo.Modes.Position;
			gizmo.TransformMode = Gizmo.TransformModes.Local;
			Assert.Equal( 2, changes );

			// The gizmo starts active: a press on the X arrow starts an edit.
			Assert.True( gizmo.Active );
			gizmo.TransformMode = Gizmo.TransformModes.World;
			Vec2 arrow = ScreenAlong( Vec3.XAxis, .6f );
			Assert.True( run.Press( arrow ) );
			run.MoveBy( arrow, 10, 0 );
			Assert.True( gizmo.Modifying );
			gizmo.DoCancelModify();
			Assert.False( gizmo.Modifying );
			Assert.Equal( new Vec3( 20, -60, -400 ), run.Object.Position );

			gizmo.Active = false;
			Assert.False( run.Press( arrow ) );
		}

		[Fact]
		public void ArrowMovesAlongItsAxisWithSnapAndCommits()
		{
			run.Gizmo.Mode = Gizmo.Modes.Position;
			run.Gizmo.SnapMove = 10;
			run.Drag( ScreenAlong( Vec3.XAxis, .6f ), 60, 0 );
			Vec3 position = run.Object.Position;
			// From where the drag began, snapped to 10 along X only.
			Assert.Equal( 50, position.X, 3 );
			Assert.Equal( -60, position.Y, 3 );
			Assert.Equal( -400, position.Z, 3 );
			Assert.Equal( new[] { "begin", "commit" }, run.Events.ToArray() );
			Assert.Equal( new[] { "begin", "end" }, run.Object.Hooks.ToArray() );

			// The XY marker moves in its plane.
			run.Gizmo.SnapMove = 0;
			Vec3 before = run.Object.Position;
			float third = run.HandleSize() / 3;
			run.Drag( run.Screen( before + new Vec3( third, third / 2, 0 ) ), 30, -30 );
			Assert.True( run.Object.Position.X > before.X + 5 && run.Object.Position.Y > before.Y + 5, run.Object.Position.ToString() );
			Assert.Equal( before.Z, run.Object.Position.Z, 3 );
		}

		[Fact]
		public void EscapeAndRightButtonRestoreTheObjects()
		{
			run.Gizmo.Mode = Gizmo.Modes.Position;
			Vec2 arrow = ScreenAlong( Vec3.YAxis, .6f );
			run.Press( arrow );
			run.MoveBy( arrow, 0, -40 );
			Assert.NotEqual( -60, run.Object.Position.Y );
			Assert.True( run.Gizmo.OnKeyDown( new KeyEventArgs( Keys.Escape ) ) );
			Assert.Equal( new Vec3( 20, -60, -400 ), run.Object.Position );

			run.Press( arrow );
			run.MoveBy( arrow, 0, -40 );
			Assert.True( run.Press( arrow, MouseButtons.Right ) );
			Assert.Equal( new Vec3( 20, -60, -400 ), run.Object.Position );
			Assert.False( run.Gizmo.OnMouseUp( MouseButtons.Left ) );
			Assert.Equal( new[] { "begin", "cancel", "begin", "cancel" }, run.Events.ToArray() );
		}

		[Fact]
		public void RingTurnsAboutItsAxisAndIsRememberedForTheNextDrag()
		{
			run.Gizmo.Mode = Gizmo.Modes.Rotation;
			float radius = run.HandleSize() * .75f;
			float angle = MathFunctions.PI / 3;
			// A point of the Y ring's near half.
			Vec2 ring = run.Screen( run.Object.Position + new Vec3( MathFunctions.Sin( angle ), 0, MathFunctions.Cos( angle ) ) * radius );
			run.Drag( ring, 0, 15 );
			Quat first = run.Object.Rotation;
			Assert.NotEqual( Quat.Identity, first );
			Vec3 up = first * new Vec3( 0, 1, 0 );
			Assert.Equal( 0, ( up - new Vec3( 0, 1, 0 ) ).Length(), 3 );

			// A drag that starts on the object away from every ring turns about the ring picked last.
			run.PickedObject = run.Object;
			run.Drag( run.Screen( run.Object.Position ) + new Vec2( .3f, 0 ), 0, 15 );
			Assert.NotEqual( first, run.Object.Rotation );
			up = run.Object.Rotation * new Vec3( 0, 1, 0 );
			Assert.Equal( 0, ( up - new Vec3( 0, 1, 0 ) ).Length(), 3 );

			// In local mode the rings turn with the object: the Z ring of an object turned a quarter
			// about X lies where the Y ring was, and the same drag turns it as far.
			Quat turned = new Quat( new Vec3( MathFunctions.Sin( MathFunctions.PI / 4 ), 0, 0 ), MathFunctions.Cos( MathFunctions.PI / 4 ) );
			run.Object.Rotation = turned;
			run.Gizmo.TransformMode = Gizmo.TransformModes.Local;
			run.Drag( ring, 0, 15 );
			Assert.Equal( TurnAngle( Quat.Identity, first ), TurnAngle( turned, run.Object.Rotation ), 3 );
		}

		static float TurnAngle( Quat from, Quat to )
		{
			return 2 * (float)Math.Acos( Math.Min( 1, Math.Abs( ( to * from.GetInverse() ).W ) ) );
		}

		/// <summary>
		/// The X arm's line from the centre, as the scale handle draws it.
		/// </summary>
		float DrawnXArm()
		{
			DebugGeometry.Instance.Clear();
			run.Gizmo.OnRender();
			DebugGeometry.Item line = DebugGeometry.Instance.items[ 0 ];
			Assert.False( line.depthTest );
			return ( line.points[ 1 ] - line.points[ 0 ] ).Length();
		}

		[Fact]
		public void ScaleHandlesScaleOneAxisOrAllAndStretchWhileDragging()
		{
			run.Gizmo.Mode = Gizmo.Modes.Scale;
			float size = run.HandleSize();
			Vec3 center = run.Object.Position;
			// Each arm points to its end nearer the camera.
			Vec3 xArm = ( center + new Vec3( size, 0, 0 ) ).Length() < ( center - new Vec3( size, 0, 0 ) ).Length() ? Vec3.XAxis : -Vec3.XAxis;
			Vec2 grip = run.Screen( center + xArm * ( size * .8f ) );
			Vec2 along = ( grip - run.Screen( center ) ) * new Vec2( run.App.VideoMode.Size.X, run.App.VideoMode.Size.Y );
			along = along / along.Length();
			float armBefore = DrawnXArm();

			run.Press( grip );
			run.MoveBy( grip, along.X * 50, along.Y * 50 );
			Assert.Equal( 1.5f, run.Object.Scale.X, 1 );
			Assert.Equal( 1, run.Object.Scale.Y );
			// The drawn arm stretches with the scale being applied.
			Assert.Equal( armBefore * run.Object.Scale.X, DrawnXArm(), 1 );
			// Cancelling puts the scale back.
			run.Gizmo.DoCancelModify();
			Assert.Equal( new Vec3( 1, 1, 1 ), run.Object.Scale );

			// Dragging the centre up scales all three axes; 100 pixels double them.
			Vec3 yArm = ( center + new Vec3( 0, size, 0 ) ).Length() < ( center - new Vec3( 0, size, 0 ) ).Length() ? Vec3.YAxis : -Vec3.YAxis;
			run.Drag( run.Screen( center + ( xArm + yArm ) * ( size * .05f ) ), 0, -100 );
			Assert.Equal( 2, run.Object.Scale.X, 1 );
			Assert.Equal( run.Object.Scale.X, run.Object.Scale.Z, 4 );
		}
	}
}
