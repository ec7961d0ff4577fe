/*
 * Turns mouse drags on a rotation ring of the gizmo into a rotation of all selected objects about
 * a shared anchor point. While a drag is active, OnMouseMove casts a camera ray, meets it with the
 * plane of the active ring, and derives an angle about that ring's axis in the handle's own frame.
 * It then optionally snaps the angle, converts the rotation to world space, and passes it to
 * SetWorldRotation. SetWorldRotation always starts from SavedTransforms, so each mouse move
 * replaces the previous result rather than adding to it.
 */
using System;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.Utils;

namespace EditorBase
{
	/// <summary>
	/// The Gizmo for edit objects.
	/// </summary>
	public abstract partial class Gizmo
	{
		private partial class TransformHandle2 : GizmoPart
		{
            /// <summary>
            /// Sets each object's orientation and position from its saved transform, so
            /// SavedTransforms must hold one entry per object at the same index.
            /// </summary>
            void SetWorldRotation(Quat value)
            {
                for (int n = 0; n < Gizmo.Instance.Objects.Count; n++)
                {
                    Gizmo.Instance.Objects[n].Rotation = value * SavedTransforms[n].Rotation;
                    Vec3 offset = SavedTransforms[n].Position - Anchor;
                    // Rotates the saved offset from the anchor, so objects orbit the anchor as a
                    // group rather than each spinning in place.
                    Gizmo.Instance.Objects[n].Position = Anchor + offset * value;
                }
            }

            /// <summary>
            /// Gives the frame in which the rings are laid out: the first object's rotation in
            /// local mode, otherwise identity.
            /// </summary>
            Quat GetHandleRotation()
            {
                if (Gizmo.Instance.TransformMode == TransformModes.Local && Gizmo.Instance.Objects.Count != 0)
                {
                    // During a drag the saved rotation is used, so the frame stays fixed while the
                    // object itself turns.
                    if (isMoved)
                        return SavedTransforms[0].Rotation;
                    return Gizmo.Instance.Objects[0].Rotation;
                }
                else
                {
                    return Quat.Identity;
                }
            }

            public override void OnMouseMove(Vec2 mousePosition)
            {
                base.OnMouseMove(mousePosition);

                if (EngineApp.Instance.MouseRelativeMode)
                    return;

                // Only an active drag rotates anything.
                if (!isMoved)
                    return;

                Vec2 mouseRelativePosition = EngineApp.Instance.MousePosition - DragStartMouse;
                Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay(mouseRelativePosition);

                Vec3 origin = Anchor;
                Quat handleRotation = GetHandleRotation();

                Vec3 dir = ray.Direction;
                // A NaN direction means no usable ray, so the objects are left as they are.
                if (!float.IsNaN(dir.X))
                {
                    Quat rotQuat = Quat.Identity;

                    // The ring planes turn with the handle, so in local mode the ray meets the
                    // plane of the ring as it is drawn.
                    Plane planeX = Plane.FromVectors(handleRotation * new Vec3(0, 1, 0), handleRotation * new Vec3(0, 0, 1), origin);
                    Plane planeY = Plane.FromVectors(handleRotation * new Vec3(1, 0, 0), handleRotation * new Vec3(0, 0, 1), origin);
                    Plane planeZ = Plane.FromVectors(handleRotation * new Vec3(1, 0, 0), handleRotation * new Vec3(0, 1, 0), origin);

                    float distanceX;
                    // ActiveAxis holds one value, so at most one branch runs. If the ray misses
                    // the plane, rotQuat stays identity and the objects snap back to their saved
                    // transforms.
                    if (ActiveAxis == DragAxis.AxisX && planeX.RayIntersection(ray, out distanceX))
                    {
                        Vec3 p = ray.GetPointOnRay(distanceX) - origin;
                        // Moves the hit point into the handle frame, so the two in-plane
                        // coordinates can be read directly.
                        p = (handleRotation.GetInverse() * p);

                        // The angle comes from the sum of the in-plane coordinates. The quaternion
                        // takes half of it, as a rotation by f about X requires.
                        float f = -(p.Y + p.Z);
                        rotQuat = rotQuat * new Quat(new Vec3(MathFunctions.Sin(f / 2), 0, 0), MathFunctions.Cos(f / 2));
                    }
                    float distanceY;
                    if (ActiveAxis == DragAxis.AxisY && planeY.RayIntersection(ray, out distanceY))
                    {
                        Vec3 p = ray.GetPointOnRay(distanceY) - origin;
                        p = (handleRotation.GetInverse() * p);

                        float f = -(p.X + p.Z);
                        rotQuat = rotQuat * new Quat(new Vec3(0, MathFunctions.Sin(f / 2), 0), MathFunctions.Cos(f / 2));
                    }
                    float distanceZ;
                    if (ActiveAxis == DragAxis.AxisZ && planeZ.RayIntersection(ray, out distanceZ))
                    {
                        Vec3 p = ray.GetPointOnRay(distanceZ) - origin;
                        p = (handleRotation.GetInverse() * p);

                        float f = -(p.X + p.Y);
                        rotQuat = rotQuat * new Quat(new Vec3(0, 0, MathFunctions.Sin(f / 2)), MathFunctions.Cos(f / 2));
                    }

                    // Normalizing keeps the rotation a unit quaternion for the angle conversion
                    // and the product that follow.
                    rotQuat.Normalize();

                    //rotation snap
                    {
                        Degree snap = Gizmo.Instance.OnGetSnapRotate();

                        if (snap != (Degree)0)
                        {
                            Angles ang = rotQuat.ToAngles();
                            Vec3 v = new Vec3(ang[0], ang[1], ang[2]);
                            // Each angle is rounded to the nearest multiple of snap. With snap 15,
                            // an angle of 22 gives floor(29.5 / 15) = 1, so 15, and an angle of 23
                            // gives floor(30.5 / 15) = 2, so 30.
                            v = v + new Vec3((float)snap, (float)snap, (float)snap) / 2f;
                            v = v / new Vec3((float)snap, (float)snap, (float)snap);
                            v = new Vec3((float)Math.Floor(v.X), (float)Math.Floor(v.Y), (float)Math.Floor(v.Z));
                            v = v * new Vec3((float)snap, (float)snap, (float)snap);
                            Angles snapped = new Angles(v[0], v[1], v[2]);
                            rotQuat = snapped.ToQuat();
                        }
                    }

                    // Conjugating by the handle rotation turns a rotation about a handle axis into
                    // the same rotation in world space. With identity it is unchanged.
                    Quat newQ = handleRotation * rotQuat * handleRotation.GetInverse();
                    newQ.Normalize();
                    SetWorldRotation(newQ);
                }
            }
		}
	}
}
