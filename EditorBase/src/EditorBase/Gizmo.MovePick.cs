/*
 * Chooses which translation handle of the gizmo lies under the cursor and starts or undoes a move
 * of the selected objects. ComputeAxisHit tests the plane squares and then the single axes.
 * CanBeginModify stores the hit, the drag origin, the cursor offset and a snapshot of every object
 * position. CancelModify writes that snapshot back, so the snapshot must stay index-aligned with
 * Objects.
 */
#region Using

using System.Diagnostics;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;

#endregion

namespace EditorBase
{
	public abstract partial class Gizmo
	{
		private partial class GizmoDebugDrawer : GizmoPart
		{
			/// <summary>
			/// Needs at least one object, as the assert checks. With a zero scale, it returns a hit
			/// with no axes set.
			/// </summary>
			private AxisHit ComputeAxisHit()
			{
				Trace.Assert(Gizmo.Instance.Objects.Count != 0);

				Vec3 position = Gizmo.Instance.GetObjectsCenter();
				float scale = ComputeScale();

				AxisHit result = new AxisHit(false, false, false);
				if (scale == 0f)
					return result;

				Quat rotation = GetReferenceRotation();
				// Plane squares have side scale/3, and axis segments run from scale/5 to scale.
				// For scale 15, plane edges sit at 5 and axes span 3 to 15.
				float third = scale / 3f;
				float fifth = scale / 5f;

				//XY plane
				if (IsNearAxis(position + rotation * new Vec3(third, 0f, 0f), position + rotation * new Vec3(third, third, 0f)) ||
					IsNearAxis(position + rotation * new Vec3(0f, third, 0f), position + rotation * new Vec3(third, third, 0f)))
				{
					result = new AxisHit(true, true, false);
				}

				//XZ plane
				if (IsNearAxis(position + rotation * new Vec3(third, 0f, 0f), position + rotation * new Vec3(third, 0f, third)) ||
					IsNearAxis(position + rotation * new Vec3(0f, 0f, third), position + rotation * new Vec3(third, 0f, third)))
				{
					result = new AxisHit(true, false, true);
				}

				//YZ plane
				if (IsNearAxis(position + rotation * new Vec3(0f, third, 0f), position + rotation * new Vec3(0f, third, third)) ||
					IsNearAxis(position + rotation * new Vec3(0f, 0f, third), position + rotation * new Vec3(0f, third, third)))
				{
					result = new AxisHit(false, true, true);
				}

				//X axis
				if (IsNearAxis(position + rotation * new Vec3(fifth, 0f, 0f), position + rotation * new Vec3(scale, 0f, 0f)))
					result = new AxisHit(true, false, false);

				//Y axis
				if (IsNearAxis(position + rotation * new Vec3(0f, fifth, 0f), position + rotation * new Vec3(0f, scale, 0f)))
					result = new AxisHit(false, true, false);

				//Z axis
				if (IsNearAxis(position + rotation * new Vec3(0f, 0f, fifth), position + rotation * new Vec3(0f, 0f, scale)))
					result = new AxisHit(false, false, true);

				// Each later test overwrites result, so an axis match beats a plane match, and Z
				// beats Y beats X.
				return result;
			}

			protected override bool CanBeginModify()
			{
				if (!Gizmo.Instance.HavePositionModifies())
					return false;

				AxisHit hit = ComputeAxisHit();
				// An empty hit leaves the previous ActiveAxes unchanged.
				if (hit.CountSetFlags() != 0)
					ActiveAxes = hit;

				if (Gizmo.Instance.PickObjectByCursorWrap() != null || hit.CountSetFlags() != 0)
				{
					dragOrigin = Gizmo.Instance.GetObjectsCenter();

					Camera camera = RendererWorld.Instance.DefaultCamera;
					Vec2 screenPosition = camera.ProjectToScreenCoordinates(dragOrigin);

					// A projection with a zero X or Y is treated as unusable, and the call falls
					// through to the base class.
					if (screenPosition.X != 0f && screenPosition.Y != 0f)
					{
						// This is the offset of the cursor from the projected center of the
						// objects.
						mouseDelta = EngineApp.Instance.MousePosition - screenPosition;

						if (points == null)
							points = new List<Vec3>();
						points.Clear();

						foreach (GizmoObject obj in Gizmo.Instance.Objects)
							points.Add(obj.Position);

						return true;
					}
				}

				return base.CanBeginModify();
			}

			protected override void ReleaseCapture()
			{
				base.ReleaseCapture();
				points.Clear();
			}

			protected internal override void CancelModify()
			{
				base.CancelModify();
				PushPointsToObjects();
				points.Clear();
			}

			/// <summary>
			/// Index i of points must still match Objects[i] as snapshotted in CanBeginModify.
			/// </summary>
			private void PushPointsToObjects()
			{
				for (int i = 0; i < Gizmo.Instance.Objects.Count; i++)
					Gizmo.Instance.Objects[i].Position = points[i];
			}
		}
	}
}
