/*
 * Moves the selected objects while the user drags a move gizmo handle. On each mouse move during a
 * drag, a ray is cast from the default camera through the mouse position, shifted by mouseDelta.
 * The ray is intersected with one of three planes through dragOrigin, each spanned by two of the
 * gizmo's rotated axes. The hit point is projected onto the active axis or axes, and the offsets
 * from dragOrigin are summed. That sum is snapped along the gizmo's own axes and added to each
 * object's stored start position in points, which is indexed in step with Gizmo.Instance.Objects.
 */
using System;
using Engine;
using Engine.MathEx;
using Engine.Renderer;

namespace EditorBase
{
    /// <summary>
    /// Represents gizmo logic.
    /// </summary>
    public abstract partial class Gizmo
    {
        private partial class GizmoDebugDrawer : GizmoPart
        {
            public override void OnMouseMove( Vec2 position )
            {
                base.OnMouseMove( position );

                // While the mouse is in relative mode, no drag update is done at all.
                if( EngineApp.Instance.MouseRelativeMode )
                    return;

                Camera camera = RendererWorld.Instance.DefaultCamera;

                // Nothing moves until isMoved marks a drag in progress.
                if( !isMoved )
                    return;

                //mouse relative position (delta)
                Vec2 mouseRelativePosition = EngineApp.Instance.MousePosition - mouseDelta;

                //mouse ray
                Ray mouseRay = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay( mouseRelativePosition );
                // A NaN ray direction would spread NaN into every object position, so the update
                // is skipped instead.
                Vec3 mouseDirection = mouseRay.Direction;

                //NaN fix
                if( float.IsNaN( mouseDirection.X ) )
                    return;

                //move planes
                Quat rotation = GetReferenceRotation();

                // The planes pass through dragOrigin, so the drag is measured from where the
                // gizmo was when the drag started.
                Plane movePlaneYZ;
                {
                    Vec3 axisY = rotation * new Vec3( 0, 1, 0 );
                    Vec3 axisZ = rotation * new Vec3( 0, 0, 1 );
                    movePlaneYZ = Plane.FromVectors( axisY, axisZ, dragOrigin );
                }
                Plane movePlaneXZ;
                {
                    Vec3 axisX = rotation * new Vec3( 1, 0, 0 );
                    Vec3 axisZ = rotation * new Vec3( 0, 0, 1 );
                    movePlaneXZ = Plane.FromVectors( axisX, axisZ, dragOrigin );
                }
                Plane movePlaneXY;
                {
                    Vec3 axisX = rotation * new Vec3( 1, 0, 0 );
                    Vec3 axisY = rotation * new Vec3( 0, 1, 0 );
                    movePlaneXY = Plane.FromVectors( axisX, axisY, dragOrigin );
                }

                // Each handle mode adds its offset from dragOrigin; the flag tests keep
                // single-axis and plane modes from both applying.
                Vec3 move = Vec3.Zero;
                // Shared by every intersection test below; each test overwrites it before it is
                // read.
                float intersectionDistance;

                //X axis
                if( ActiveAxes.X && ActiveAxes.CountSetFlags() == 1 &&
                    movePlaneXY.RayIntersection( mouseRay, out intersectionDistance ) )
                {
                    // The X handle hits the XY plane, and projecting onto the line through
                    // dragOrigin along the rotated X axis discards the Y part of the hit.
                    Vec3 point = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 1, 0, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    move = move + ( point - dragOrigin );
                }

                //Y axis
                if( ActiveAxes.Y && ActiveAxes.CountSetFlags() == 1 &&
                    movePlaneXY.RayIntersection( mouseRay, out intersectionDistance ) )
                {
                    Vec3 point = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 1, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    move = move + ( point - dragOrigin );
                }

                //Z axis
                if( ActiveAxes.Z && ActiveAxes.CountSetFlags() == 1 )
                {
                    float directionX = Math.Abs( camera.Direction.X );
                    float directionY = Math.Abs( camera.Direction.Y );
                    // The camera's world X and Y components choose the plane, not the rotated
                    // axes. For example, direction (0.9, 0.2, -0.4) gives 0.9 > 0.2 and picks the
                    // YZ plane; otherwise the XZ plane is used.
                    Plane currentPlane = directionX > directionY ? movePlaneYZ : movePlaneXZ;
                    if( currentPlane.RayIntersection( mouseRay, out intersectionDistance ) )
                    {
                        Vec3 point = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 0, 1 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                        move = move + ( point - dragOrigin );
                    }
                }

                //XY plane
                if( ActiveAxes.X && ActiveAxes.Y &&
                    movePlaneXY.RayIntersection( mouseRay, out intersectionDistance ) )
                {
                    // The same hit point is projected onto both axes through dragOrigin. Summing
                    // the two offsets rebuilds the hit's displacement within the plane.
                    Vec3 pointX = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 1, 0, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    Vec3 pointY = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 1, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    move = move + ( pointX - dragOrigin );
                    move = move + ( pointY - dragOrigin );
                }

                //XZ plane
                if( ActiveAxes.X && ActiveAxes.Z &&
                    movePlaneXZ.RayIntersection( mouseRay, out intersectionDistance ) )
                {
                    Vec3 pointX = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 1, 0, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    Vec3 pointZ = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 0, 1 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    move = move + ( pointX - dragOrigin );
                    move = move + ( pointZ - dragOrigin );
                }

                //YZ plane
                if( ActiveAxes.Y && ActiveAxes.Z &&
                    movePlaneYZ.RayIntersection( mouseRay, out intersectionDistance ) )
                {
                    Vec3 pointY = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 1, 0 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    Vec3 pointZ = MathUtils.ProjectPointToLine( dragOrigin, dragOrigin + rotation * new Vec3( 0, 0, 1 ), mouseRay.GetPointOnRay( intersectionDistance ) );
                    move = move + ( pointY - dragOrigin );
                    move = move + ( pointZ - dragOrigin );
                }

                // Multiplying by the inverse rotation expresses the offset along the gizmo's local
                // axes, so snapping acts per handle axis.
                move = move * rotation.GetInverse();

                //snap
                float snap = Gizmo.Instance.OnGetSnapMove();
                // A snap value of zero turns snapping off and leaves the raw offset.
                if( snap != 0 )
                {
                    Vec3 snapped = move;
                    Vec3 snapVector = new Vec3( snap, snap, snap );
                    // Adding half a step before flooring rounds each component to the nearest
                    // multiple. With snap 0.5 and X = 1.3: 1.55 / 0.5 = 3.1, floor 3, times 0.5
                    // gives 1.5. For -0.2 it gives 0.05 / 0.5 = 0.1, floor 0, so 0.
                    snapped = snapped + snapVector / 2;
                    snapped = snapped / snapVector;
                    Vec3i steps = new Vec3i( (int)Math.Floor( snapped.X ), (int)Math.Floor( snapped.Y ), (int)Math.Floor( snapped.Z ) );
                    snapped = steps.ToVec3();
                    snapped = snapped * snapVector;

                    // Only the components of active axes take the snapped value; the others keep
                    // their local unsnapped value.
                    if( ActiveAxes.X )
                        move.X = snapped.X;
                    if( ActiveAxes.Y )
                        move.Y = snapped.Y;
                    if( ActiveAxes.Z )
                        move.Z = snapped.Z;
                }

                // Rotating back returns the snapped offset to world space before it is applied.
                move = move * rotation;

                // Each position is set from its start point plus the total offset, not
                // accumulated, so repeated mouse events do not compound the move.
                for( int n = 0; n < Gizmo.Instance.Objects.Count; n++ )
                    Gizmo.Instance.Objects[ n ].Position = points[ n ] + move;
            }
        }
    }
}
