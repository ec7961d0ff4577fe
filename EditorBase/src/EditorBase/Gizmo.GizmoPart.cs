/*
 * Handles shared input for the gizmo's parts. A left press on a part that can begin modifying
 * captures the mouse and records an anchor. The first move past a three-pixel threshold starts the
 * modification, calling the clone step first if Shift is held. Releasing any button commits the
 * change, and Escape or a right click cancels it. Helpers turn a pixel size into a world length at
 * the objects' depth and test whether the cursor lies near a projected axis segment.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using Engine;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer;

namespace EditorBase
{
	public abstract partial class Gizmo
	{
		partial class TransformHandle : Gizmo.GizmoPart
		{
			Vec2 DragDelta;

			Vec2 DragAnchor;

			List<Gizmo.TransformHandle.HandleEntry> Handles;

			Vec3 Origin;

			Vec3 AppliedScale;

			Gizmo.TransformHandle.AxisMask ActiveAxes = new Gizmo.TransformHandle.AxisMask( true, false, false );

			/// <summary>
			/// World length that spans the configured pixel count at the objects' depth, so the
			/// handle keeps a steady on-screen size; this is 0 when the center's projection has a
			/// zero coordinate.
			/// </summary>
			float ComputeHandleSize()
			{
				return GetScreenScale( Gizmo.Instance.handleSizeInPixels );
			}

			/// <summary>
			/// Only the first selected object's rotation is used; an empty selection gives
			/// identity.
			/// </summary>
			Quat GetObjectRotation()
			{
				var objects = Gizmo.Instance.Objects;
				if( objects.Count == 0 )
					return Quat.Identity;
				return objects[ 0 ].Rotation;
			}
		}

		/// <summary>
		/// Returns true at the first object that allows rotation, so an empty selection gives
		/// false.
		/// </summary>
		bool AnyObjectAllowsRotate()
		{
			if( Objects.Count == 0 )
				return false;
			foreach( var obj in Objects )
			{
				if( obj.IsAllowRotate() )
					return true;
			}
			return false;
		}

		bool AnyObjectAllowsScale()
		{
			if( Objects.Count == 0 )
				return false;
			foreach( var obj in Objects )
			{
				if( obj.IsAllowScale() )
					return true;
			}
			return false;
		}


		public bool Active
		{
			set
			{
				active = value;
			}
			get
			{
				return active;
			}
		}

		/// <summary>
		/// True while any part is pressed or dragging, whatever the current mode.
		/// </summary>
		public bool Modifying
		{
			get
			{
				foreach( GizmoPart part in gizmoTypes )
				{
					if( part.IsEngaged() )
						return true;
				}
				return false;
			}
		}

		public void DoCancelModify()
		{
			// Only the part at the current mode's index is checked and cancelled.
			if( gizmoTypes[ (int)mode ].IsEngaged() )
				gizmoTypes[ (int)mode ].CancelModify();
		}

		class GizmoPart
		{
			protected Vec2 anchorPoint;
			protected bool isPressed;
			protected bool isMoved;

			static GizmoPart()
			{
			}

			public virtual bool OnKeyDown( KeyEventArgs e )
			{
				switch( e.KeyCode )
				{
				case Keys.Escape:
					// Escape counts as handled only during a press or drag; otherwise it falls
					// through as unhandled.
					if( isMoved || isPressed )
					{
						CancelModify();
						return true;
					}
					break;
				}

				return false;
			}

			public virtual bool OnKeyUp( KeyEventArgs e )
			{
				return false;
			}

			public virtual bool OnMouseDown( MouseButtons button )
			{
				switch( button )
				{
				case MouseButtons.Left:
					// The base CanBeginModify returns false, so only parts that override it can
					// start a press. Capturing the mouse keeps its events coming while the cursor
					// leaves the window.
					if( Gizmo.Instance.Objects.Count > 0 && CanBeginModify() )
					{
						isPressed = true;
						anchorPoint = EngineApp.Instance.MousePosition;
						EngineApp.Instance.WindowControl.Capture = true;
						return true;
					}
					break;

				case MouseButtons.Right:
					if( isMoved || isPressed )
					{
						CancelModify();
						return true;
					}
					break;

				}

				return false;
			}

			public virtual bool OnMouseUp( MouseButtons button )
			{
				// Any button release ends an active press; ReleaseCapture commits only if a drag
				// actually began.
				if( isMoved || isPressed )
				{
					ReleaseCapture();
					return true;
				}

				return false;
			}

			public virtual bool OnMouseDoubleClick( MouseButtons button )
			{
				return false;
			}

			public virtual void OnMouseMove( Vec2 mouse )
			{
				if( !isPressed )
					return;

				if( isMoved )
					return;

				var screenSize = EngineApp.Instance.VideoMode.Size;
				// Mouse positions are in screen fractions, so scaling by the video size gives
				// pixels; on a 1920-wide screen, a 0.001 change in X is about 1.9 pixels, still
				// under the threshold.
				var offset = ( mouse - anchorPoint ) * new Vec2( screenSize.X, screenSize.Y );
				if( Math.Abs( offset.X ) < 3f && Math.Abs( offset.Y ) < 3f )
					return;

				isMoved = true;
				// The clone step runs before OnBeginModify, and only once, because isMoved stops
				// later moves here.
				if( EngineApp.Instance.IsKeyPressed( Keys.Shift ) )
					Gizmo.Instance.OnCloneAndSelectObjects();
				Gizmo.Instance.OnBeginModify();
			}

			public virtual void OnTick( float delta )
			{
			}

			public virtual void OnRender()
			{
			}

			public virtual void OnRenderUI()
			{
			}

			public bool IsNearAxis( Vec3 pointA, Vec3 pointB )
			{
				var mouse = EngineApp.Instance.MousePosition;
				var camera = RendererWorld.Instance.DefaultCamera;
				var screenA = camera.ProjectToScreenCoordinates( pointA );
				var screenB = camera.ProjectToScreenCoordinates( pointB );
				// A projected coordinate of exactly zero is treated as not visible, so the axis is
				// not picked.
				if( screenA.X == 0 || screenA.Y == 0 || screenB.X == 0 || screenB.Y == 0 )
					return false;
				var screenSize = EngineApp.Instance.VideoMode.Size;
				var tolerance = new Vec2(
					(float)Gizmo.Instance.pickToleranceInPixels / screenSize.X,
					(float)Gizmo.Instance.pickToleranceInPixels / screenSize.Y );
				// The box around the segment, grown by the tolerance, cheaply rejects cursors
				// beyond the segment's ends.
				var rect = new Rect( screenA );
				rect.Add( screenB );
				rect.Expand( tolerance );
				if( !rect.IsContainsPoint( mouse ) )
					return false;
				// The cursor's offset from its projection onto the segment's line must fit the
				// tolerance on each axis; with 5 pixels on a 1000-wide screen, X allows 0.005.
				var diff = MathUtils.ProjectPointToLine( screenA, screenB, mouse ) - mouse;
				if( Math.Abs( diff.X ) > tolerance.X )
					return false;
				return Math.Abs( diff.Y ) <= tolerance.Y;
			}

			protected float GetScreenScale( int pixels )
			{
				Trace.Assert( Gizmo.Instance.Objects.Count != 0 );
				var camera = RendererWorld.Instance.DefaultCamera;
				var center = Gizmo.Instance.GetObjectsCenter();
				var screenCenter = camera.ProjectToScreenCoordinates( center );
				if( screenCenter.X == 0f || screenCenter.Y == 0f )
					return 0f;
				// Shifting the projected center by the given pixels vertically and casting back onto the
				// camera-facing plane through the center gives the world length that covers that many
				// pixels at the objects' depth.
				var offsetY = (float)pixels / EngineApp.Instance.VideoMode.Size.Y;
				var ray = camera.GetCameraToViewportRay( screenCenter + new Vec2( 0f, offsetY ) );
				// The plane is spanned by the camera's up and side vectors through the center, so
				// it faces the camera.
				var plane = Plane.FromVectors( camera.Up, Vec3.Cross( camera.Direction, camera.Up ), center );
				var intersected = plane.RayIntersection( ray, out var scale );
				Trace.Assert( intersected );
				var point = ray.GetPointOnRay( scale );
				return ( point - center ).Length();
			}

			protected virtual bool CanBeginModify()
			{
				return false;
			}

			protected virtual void ReleaseCapture()
			{
				EngineApp.Instance.WindowControl.Capture = false;
				// A click without a drag only clears the flags and commits nothing.
				if( isMoved )
				{
					Gizmo.Instance.OnCommitModify();
				}
				isMoved = false;
				isPressed = false;
			}

			/// <summary>
			/// Unlike release, this always calls OnCancelModify, even when no drag began.
			/// </summary>
			protected internal virtual void CancelModify()
			{
				EngineApp.Instance.WindowControl.Capture = false;
				isMoved = false;
				isPressed = false;
				Gizmo.Instance.OnCancelModify();
			}

			public bool IsEngaged()
			{
				if( isMoved )
					return true;
				return isPressed;
			}
		}
	};
}
