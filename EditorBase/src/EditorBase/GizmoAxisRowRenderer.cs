using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer;

namespace EditorBase
{
    partial class Gizmo
    {
        private partial class GizmoDebugDrawer : GizmoPart
        {
            #region AxisRowRenderer Locals

            private Vec3 dragOrigin;
            private Vec2 mouseDelta;
            private List<Vec3> points;
            private AxisHit ActiveAxes = new AxisHit(true, true, false);

            #endregion

            #region AxisRowRenderer Functions

            private float ComputeScale()
            {
                return GetScreenScale(Gizmo.Instance.handleSizeInPixels);
            }

            /// <summary>
            /// In Local mode the arrows follow the first selected object's rotation. With no
            /// objects, or in any other mode, they stay world-aligned.
            /// </summary>
            private Quat GetReferenceRotation()
            {
                var gizmo = Gizmo.Instance;

                if (gizmo.TransformMode == TransformModes.Local &&
                    gizmo.Objects.Count > 0)
                {
                    return gizmo.Objects[0].Rotation;
                }

                return Quat.Identity;
            }
            #endregion
        }
    }
}
