/*
 * Works out which part of a rotation handle is under the mouse and sets up or undoes a rotation
 * drag. PickHandle samples the three rings (rotated by the handle rotation), then a camera-facing
 * circle, then a disc around the projected center, and returns the first part that is hit.
 * CanBeginModify uses that pick and remembers the last ring. It also stores the drag anchor and
 * the mouse offset, and snapshots every object's position and rotation. CancelModify writes those
 * snapshots back, and both CancelModify and ReleaseCapture empty the list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Engine;
using Engine.MathEx;
using Engine.Renderer;


namespace EditorBase
{
	public abstract partial class Gizmo
	{
		private partial class TransformHandle : GizmoPart
		{
			internal struct AxisMask
			{
				public bool X;
				public bool Y;
				public bool Z;

				public AxisMask(bool x, bool y, bool z)
				{
					X = x;
					Y = y;
					Z = z;
				}

				/// <summary>
				/// Returns how many flags are true, so (true, false, true) gives 2.
				/// </summary>
				public int CountSetFlags()
				{
					return (X ? 1 : 0) + (Y ? 1 : 0) + (Z ? 1 : 0);
				}
			}

			/////////////////////////////////////////

			struct HandleEntry
			{
				public Vec3 Position;
				public Vec3 Scale;
			}
		}

		/// <summary>
		/// Represents a rotation gizmo.
		/// </summary>
		private partial class TransformHandle2 : GizmoPart
		{
			Vec2 DragStartMouse;
			List<HandleSnapshot> SavedTransforms;

			Vec3 Anchor;

			DragAxis ActiveAxis;
			DragAxis LastPickedRing = DragAxis.AxisZ;

			/// <summary>
			/// Because parts are tested in a fixed order and the first hit wins, a ring beats the
			/// screen circle, which beats the center disc. A zero scale picks nothing.
			/// </summary>
			DragAxis PickHandle()
			{
				Trace.Assert(Gizmo.Instance.Objects.Count != 0);
				Vec3 origin = Gizmo.Instance.GetObjectsCenter();

				//calculate coef
				float coef = GetScale();
				if (coef == 0)
					return DragAxis.None;
				// The rings use 0.75 of the scale while the screen circle uses the full scale, so
				// the screen circle lies outside them.
				float radius = coef * .75f;
				float distance = DistanceToCamera(origin);

				Camera camera = RendererWorld.Instance.DefaultCamera;
				Vec3 side = Vec3.Cross(camera.Direction, camera.Up);
				Vec3 lastPoint = Vec3.Zero;
				Quat rotation = GetHandleRotation();
				float step = MathFunctions.PI / 16;

				//x axis
				for (float angle = 0; angle <= MathFunctions.PI * 2 + step; angle += step)
				{
					Vec3 circlePoint = new Vec3(0, MathFunctions.Sin(angle), MathFunctions.Cos(angle)) * radius;
					Vec3 point = origin + rotation * circlePoint;
					// Each sample is tested as a segment from the previous sample, so angle 0 is
					// skipped because lastPoint does not yet lie on this ring. The distance check
					// keeps only points no farther from the camera than the center, so the back
					// half of a ring cannot be picked through the front.
					if (angle != 0 && DistanceToCamera(point) <= distance && IsNearAxis(lastPoint, point))
						return DragAxis.AxisX;
					lastPoint = point;
				}

				//y axis
				for (float angle = 0; angle <= MathFunctions.PI * 2 + step; angle += step)
				{
					Vec3 circlePoint = new Vec3(MathFunctions.Sin(angle), 0, MathFunctions.Cos(angle)) * radius;
					Vec3 point = origin + rotation * circlePoint;
					if (angle != 0 && DistanceToCamera(point) <= distance && IsNearAxis(lastPoint, point))
						return DragAxis.AxisY;
					lastPoint = point;
				}

				//z axis
				for (float angle = 0; angle <= MathFunctions.PI * 2 + step; angle += step)
				{
					Vec3 circlePoint = new Vec3(MathFunctions.Sin(angle), MathFunctions.Cos(angle), 0) * radius;
					Vec3 point = origin + rotation * circlePoint;
					if (angle != 0 && DistanceToCamera(point) <= distance && IsNearAxis(lastPoint, point))
						return DragAxis.AxisZ;
					lastPoint = point;
				}

				//circle facing the camera
				for (float angle = 0; angle <= MathFunctions.PI * 2 + step; angle += step)
				{
					// The circle is built from the camera's side and up vectors, so it faces the
					// camera whatever the handle rotation is. No depth check is applied.
					Vec3 point = origin + side * MathFunctions.Cos(angle) * coef;
					point = point + camera.Up * MathFunctions.Sin(angle) * coef;
					if (angle != 0 && IsNearAxis(lastPoint, point))
						return DragAxis.Screen;
					lastPoint = point;
				}

				//center on screen
				Vec2 mouse = EngineApp.Instance.MousePosition;
				Vec2 screenOrigin = camera.ProjectToScreenCoordinates(origin);
				// A projected coordinate of exactly zero ends the pick with None.
				if (screenOrigin.X == 0 || screenOrigin.Y == 0)
					return DragAxis.None;

				// The pixel size is divided by the video mode size per component, and the mouse
				// offset is divided by that, giving an elliptical test. For example, with a handle
				// of 40 pixels and a tolerance of 10 pixels, the size is 40, which gives radii
				// 0.05 and about 0.067 on an 800x600 mode.
				float size = Gizmo.Instance.handleSizeInPixels * .75f + Gizmo.Instance.pickToleranceInPixels;
				Vec2 screenSize = new Vec2(size / EngineApp.Instance.VideoMode.Size.X,
					size / EngineApp.Instance.VideoMode.Size.Y);
				if (((mouse - screenOrigin) / screenSize).Length() <= 1)
					return DragAxis.Selected;

				return DragAxis.None;
			}

			float GetScale()
			{
				return GetScreenScale(Gizmo.Instance.handleSizeInPixels);
			}

			float DistanceToCamera(Vec3 position)
			{
				Camera camera = RendererWorld.Instance.DefaultCamera;
				Vec3 viewFrom = camera.Position;
				return (viewFrom - position).Length();
			}

			protected override bool CanBeginModify()
			{
				if (Gizmo.Instance.AnyObjectAllowsRotate() == false)
					return false;

				DragAxis axis = PickHandle();

				// A ring hit is remembered in LastPickedRing, so a later drag that starts off the
				// rings turns about the ring picked last.
				if (axis == DragAxis.AxisX || axis == DragAxis.AxisY ||
					axis == DragAxis.AxisZ)
					this.LastPickedRing = axis;

				ActiveAxis = axis;

				// With no handle under the mouse, the drag falls back to LastPickedRing.
				if (ActiveAxis == DragAxis.None)
					ActiveAxis = LastPickedRing;

				GizmoObject obj = Gizmo.Instance.PickObjectByCursorWrap();
				// A drag starts when an object is under the cursor or a handle was picked, and
				// only if the anchor projects to nonzero coordinates. Otherwise the base class
				// decides.
				if (obj != null || axis != DragAxis.None)
				{
					Anchor = Gizmo.Instance.GetObjectsCenter();

					Camera camera = RendererWorld.Instance.DefaultCamera;
					Vec2 ssOrigin = camera.ProjectToScreenCoordinates(Anchor);

					if (ssOrigin.X != 0 && ssOrigin.Y != 0)
					{
						// The mouse is kept as an offset from the projected anchor rather than as
						// an absolute position.
						DragStartMouse = EngineApp.Instance.MousePosition - ssOrigin;

						if (SavedTransforms == null)
							SavedTransforms = new List<HandleSnapshot>();
						else
							SavedTransforms.Clear();

						foreach (GizmoObject gizmoObject in Gizmo.Instance.Objects)
						{
							HandleSnapshot snapshot = new HandleSnapshot();
							snapshot.Position = gizmoObject.Position;
							snapshot.Rotation = gizmoObject.Rotation;
							SavedTransforms.Add(snapshot);
						}

						return true;
					}
				}
				return base.CanBeginModify();
			}

			protected override void ReleaseCapture()
			{
				base.ReleaseCapture();
				SavedTransforms.Clear();
			}

			protected internal override void CancelModify()
			{
				base.CancelModify();

				// The snapshots are restored before the list is cleared, since the clear discards
				// the only copy.
				ApplySavedTransforms();

				SavedTransforms.Clear();
			}

			void ApplySavedTransforms()
			{
				for (int n = 0; n < Gizmo.Instance.Objects.Count; n++)
				{
					// Entry n of SavedTransforms matches object n only while both lists keep the
					// order they had when the drag began.
					Gizmo.Instance.Objects[n].Position = SavedTransforms[n].Position;
					Gizmo.Instance.Objects[n].Rotation = SavedTransforms[n].Rotation;
				}
			}
		}

	}
}
