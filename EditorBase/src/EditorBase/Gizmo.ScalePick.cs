/*
 * Handles hit testing and drag start for the scale handle of the gizmo. HitTestAxes works out
 * which scale axes the cursor is over, using DistanceToCamera to choose the end of each arm that
 * faces the camera. CanBeginModify starts a drag when that mask is non-empty or an object is under
 * the cursor, and snapshots each object's position and scale into Handles. ReleaseCapture and
 * CancelModify empty that list when a drag ends, and CancelModify calls RestoreOldPositions first.
 */
#region Imports

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

#endregion

namespace EditorBase
{
	public abstract partial class Gizmo
	{
        private partial class TransformHandle : GizmoPart
        {
            AxisMask HitTestAxes()
            {
                // The hit test needs a selection, since the center and arm ends below are all
                // taken from it.
                System.Diagnostics.Trace.Assert(Gizmo.Instance.Objects.Count != 0);
                Vec3 origin = Gizmo.Instance.GetObjectsCenter();
                float size = ComputeHandleSize();
                // With a zero handle size every arm end would sit at the origin, so no axis is
                // reported.
                if (size == 0)
                {
                    return new AxisMask(false, false, false);
                }

                Vec3 xPositive = origin + GetObjectRotation() * new Vec3(size, 0, 0);
                Vec3 xNegative = origin - GetObjectRotation() * new Vec3(size, 0, 0);
                // Each axis arm is drawn on the side nearer the camera, so the hit test uses that
                // end. The positive end is taken when it is strictly closer; a tie takes the
                // negative end.
                Vec3 xEnd = DistanceToCamera(xPositive) < DistanceToCamera(xNegative) ? xPositive : xNegative;
                Vec3 xDirection = xEnd - origin;

                Vec3 yPositive = origin + GetObjectRotation() * new Vec3(0, size, 0);
                Vec3 yNegative = origin - GetObjectRotation() * new Vec3(0, size, 0);
                Vec3 yEnd = DistanceToCamera(yPositive) < DistanceToCamera(yNegative) ? yPositive : yNegative;
                Vec3 yDirection = yEnd - origin;

                Vec3 zPositive = origin + GetObjectRotation() * new Vec3(0, 0, size);
                Vec3 zNegative = origin - GetObjectRotation() * new Vec3(0, 0, size);
                Vec3 zEnd = DistanceToCamera(zPositive) < DistanceToCamera(zNegative) ? zPositive : zNegative;
                Vec3 zDirection = zEnd - origin;

                // Uniform scale is checked first. The step takes fractions 0.025, 0.05 and so on
                // while below 0.4, and pairs the same fraction on two arms, so the probes stay in
                // the small corner near the origin. A hit there selects all three axes.
                for (float step = 0.025f; step < 0.4f; step += 0.025f)
                {
                    if (IsNearAxis(origin + xDirection * step, origin + yDirection * step) ||
                        IsNearAxis(origin + xDirection * step, origin + zDirection * step) ||
                        IsNearAxis(origin + yDirection * step, origin + zDirection * step))
                    {
                        return new AxisMask(true, true, true);
                    }
                }

                // Single axes come next, each tested from the origin to its chosen end in X, Y, Z
                // order, so where arms overlap on screen the earlier axis wins.
                if (IsNearAxis(origin, xEnd))
                {
                    return new AxisMask(true, false, false);
                }
                if (IsNearAxis(origin, yEnd))
                {
                    return new AxisMask(false, true, false);
                }
                if (IsNearAxis(origin, zEnd))
                {
                    return new AxisMask(false, false, true);
                }

                // Planes come last, probed at 0.7 and 0.5 along two arms. With size 2, for
                // example, that is points 1.4 and 1.0 along X and Y. They are only reached when no
                // uniform or single-axis probe matched.
                if (IsNearAxis(origin + xDirection * 0.7f, origin + yDirection * 0.7f) ||
                    IsNearAxis(origin + xDirection * 0.5f, origin + yDirection * 0.5f))
                {
                    return new AxisMask(true, true, false);
                }
                if (IsNearAxis(origin + xDirection * 0.7f, origin + zDirection * 0.7f) ||
                    IsNearAxis(origin + xDirection * 0.5f, origin + zDirection * 0.5f))
                {
                    return new AxisMask(true, false, true);
                }
                if (IsNearAxis(origin + yDirection * 0.7f, origin + zDirection * 0.7f) ||
                    IsNearAxis(origin + yDirection * 0.5f, origin + zDirection * 0.5f))
                {
                    return new AxisMask(false, true, true);
                }

                return new AxisMask(false, false, false);
            }

            /// <summary>
            /// Straight-line distance from the default camera, used here only to compare the two
            /// ends of an arm.
            /// </summary>
            float DistanceToCamera(Vec3 position)
            {
                Camera camera = RendererWorld.Instance.DefaultCamera;
                Vec3 difference = camera.Position - position;
                return difference.Length();
            }

            protected override bool CanBeginModify()
            {
                // If no selected object allows scaling, no drag can start, whatever is under the
                // cursor.
                if (!Gizmo.Instance.AnyObjectAllowsScale())
                    return false;

                AxisMask axes = HitTestAxes();
                // A miss leaves ActiveAxes at its earlier value, so a drag started by clicking an
                // object reuses the axes that were last active.
                if (axes.CountSetFlags() != 0)
                {
                    ActiveAxes = axes;
                }

                GizmoObject objectUnderCursor = Gizmo.Instance.PickObjectByCursorWrap();
                if (objectUnderCursor != null || axes.CountSetFlags() != 0)
                {
                    Origin = Gizmo.Instance.GetObjectsCenter();
                    Camera camera = RendererWorld.Instance.DefaultCamera;
                    Vec2 screenPosition = camera.ProjectToScreenCoordinates(Origin);
                    // If either projected coordinate is exactly zero, the drag setup is skipped
                    // and the base decision is returned.
                    if (screenPosition.X != 0 && screenPosition.Y != 0)
                    {
                        // DragDelta is the cursor's offset from the projected center and
                        // DragAnchor is the cursor at drag start. AppliedScale starts at 1 on
                        // every axis, so no scale has been applied yet.
                        DragDelta = EngineApp.Instance.MousePosition - screenPosition;
                        DragAnchor = EngineApp.Instance.MousePosition;
                        AppliedScale = new Vec3(1, 1, 1);
                        // The list is created once and then reused across drags.
                        if (Handles == null)
                        {
                            Handles = new List<HandleEntry>();
                        }
                        Handles.Clear();
                        // One entry per object, in the same order as Objects, holding its start
                        // position and scale.
                        foreach (GizmoObject gizmoObject in Gizmo.Instance.Objects)
                        {
                            HandleEntry entry = new HandleEntry();
                            entry.Position = gizmoObject.Position;
                            entry.Scale = gizmoObject.Scale;
                            Handles.Add(entry);
                        }
                        return true;
                    }
                }
                return base.CanBeginModify();
            }

            protected override void ReleaseCapture()
            {
                base.ReleaseCapture();
                // The start snapshots are dropped once capture ends.
                Handles.Clear();
            }

            protected internal override void CancelModify()
            {
                base.CancelModify();
                // RestoreOldPositions runs before the clear, so the snapshots taken at drag start
                // are still in Handles while it runs.
                RestoreOldPositions();
                Handles.Clear();
            }
        }
    }
}
