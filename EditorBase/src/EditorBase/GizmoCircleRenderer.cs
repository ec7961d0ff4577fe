/*
 * Draws the rotation gizmo's rings each frame as debug lines around the selection center or the
 * drag anchor. Which ring is highlighted in yellow comes from the axis being dragged or, when
 * idle, from the handle under the cursor, falling back to the last picked ring. Two rings always
 * face the camera. Three rings follow the handle rotation and are drawn only on their near half.
 */
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer;

namespace EditorBase
{
	public abstract partial class Gizmo
	{
		private partial class TransformHandle2 : GizmoPart
		{
			/// <summary>
			/// Draws the rotation rings each frame, and only when some selected object allows
			/// rotation.
			/// </summary>
			public override void OnRender()
			{
				base.OnRender();

				if (!Gizmo.Instance.AnyObjectAllowsRotate())
					return;

				Engine.MathEx.ColorValue yellow = new Engine.MathEx.ColorValue(1.0f, 1.0f, 0.0f);
				Engine.MathEx.ColorValue green = new Engine.MathEx.ColorValue(0.0f, 1.0f, 0.0f);
				Engine.MathEx.ColorValue blue = new Engine.MathEx.ColorValue(0.0f, 0.0f, 1.0f);
				Engine.MathEx.ColorValue red = new Engine.MathEx.ColorValue(1.0f, 0.0f, 0.0f);
				Engine.MathEx.ColorValue lightGray = new Engine.MathEx.ColorValue(0.66f, 0.66f, 0.66f);
				Engine.MathEx.ColorValue darkGray = new Engine.MathEx.ColorValue(0.33f, 0.33f, 0.33f);

				// Dragging keeps the grabbed ring lit. When idle, a ring stays highlighted even
				// after the cursor leaves it, because a None pick falls back to LastPickedRing.
				DragAxis type;
				if (isMoved)
					type = ActiveAxis;
				else
				{
					type = PickHandle();
					if (type == DragAxis.None)
						type = LastPickedRing;
				}

				Vec3 center;
				if (isMoved)
					center = Anchor;
				else
					center = Gizmo.Instance.GetObjectsCenter();

				float scale = GetScale();
				// A zero scale gives zero-size rings, so nothing is drawn. This return and the one
				// above come before DepthTest is switched off, so they never leave it disabled.
				if (scale == 0f)
					return;

				float radius = scale * 0.75f;
				float cameraDistance = DistanceToCamera(center);

				// Turning off the depth test keeps the rings visible through scene geometry. It is
				// turned back on after the last ring.
				Engine.Utils.DebugGeometry.Instance.DepthTest = false;

				Camera camera = Engine.Renderer.RendererWorld.Instance.DefaultCamera;
				Vec3 direction = camera.Direction;
				Vec3 up = camera.Up;
				// Right and Up span the plane facing the camera, so the disc and the two grey
				// rings built from them always face the viewer.
				Vec3 right = Vec3.Cross(direction, up);
				Vec3 lastPoint = Vec3.Zero;
				Quat rotation = GetHandleRotation();

				if (type == DragAxis.Selected)
				{
					Engine.Utils.DebugGeometry.Instance.Color = new Engine.MathEx.ColorValue(0.2f, 0.2f, 0.2f, 0.33f);
					List<Vec3> vertices = new List<Vec3>();
					List<int> indices = new List<int>();
					float angle = 0f;

					// Builds a triangle fan: each step adds a triangle of center, previous point
					// and current point. At angle 0 there is no previous point yet, so no triangle
					// is added.
					while (angle <= 6.38136f)
					{
						Vec3 point = center + right * MathFunctions.Cos(angle) * radius;
						point = point + camera.Up * MathFunctions.Sin(angle) * radius;
						if (angle != 0f)
						{
							int index = vertices.Count;
							vertices.Add(center);
							vertices.Add(lastPoint);
							vertices.Add(point);
							indices.Add(index);
							indices.Add(index + 1);
							indices.Add(index + 2);
						}

						lastPoint = point;
						angle += 0.09817477f;
					}

					Engine.Utils.DebugGeometry.Instance.AddVertexIndexBuffer(
						vertices,
						indices,
						Mat4.Identity,
						true, false);
				}

				Engine.Utils.DebugGeometry.Instance.Color = darkGray;

				float angle2 = 0f;

				// On the first step lastPoint still holds the previous loop's last point. The
				// angle != 0 test keeps the two from being joined.
				while (angle2 <= 6.38136f)
				{
					Vec3 point2 = center + right * MathFunctions.Cos(angle2) * radius;
					point2 = point2 + camera.Up * MathFunctions.Sin(angle2) * radius;
					if (angle2 != 0f)
						Engine.Utils.DebugGeometry.Instance.AddLine(lastPoint, point2);
					lastPoint = point2;
					angle2 += 0.09817477f;
				}

				Engine.Utils.DebugGeometry.Instance.Color = (type == DragAxis.Screen) ? yellow : lightGray;

				float angle3 = 0f;

				// The outer view ring uses the full scale as its radius, while the other rings use
				// 0.75 of it.
				while (angle3 <= 6.38136f)
				{
					Vec3 point3 = center + right * MathFunctions.Cos(angle3) * scale;
					point3 = point3 + camera.Up * MathFunctions.Sin(angle3) * scale;
					if (angle3 != 0f)
						Engine.Utils.DebugGeometry.Instance.AddLine(lastPoint, point3);
					lastPoint = point3;
					angle3 += 0.09817477f;
				}

				Engine.Utils.DebugGeometry.Instance.Color = (type == DragAxis.AxisX) ? yellow : red;

				float angle4 = 0f;

				while (angle4 <= 6.38136f)
				{
					// The X ring lies in the local YZ plane. A segment is drawn only when its new
					// point is no farther from the camera than the center is, which hides the back
					// half of the ring.
					Vec3 point4 = center + rotation * (new Vec3(0f, MathFunctions.Sin(angle4), MathFunctions.Cos(angle4)) * radius);
					if (angle4 != 0f && DistanceToCamera(point4) <= cameraDistance)
						Engine.Utils.DebugGeometry.Instance.AddLine(lastPoint, point4);
					lastPoint = point4;
					angle4 += 0.09817477f;
				}

				Engine.Utils.DebugGeometry.Instance.Color = (type == DragAxis.AxisY) ? yellow : green;

				float angle5 = 0f;

				while (angle5 <= 6.38136f)
				{
					Vec3 point5 = center + rotation * (new Vec3(MathFunctions.Sin(angle5), 0f, MathFunctions.Cos(angle5)) * radius);
					if (angle5 != 0f && DistanceToCamera(point5) <= cameraDistance)
						Engine.Utils.DebugGeometry.Instance.AddLine(lastPoint, point5);
					lastPoint = point5;
					angle5 += 0.09817477f;
				}

				Engine.Utils.DebugGeometry.Instance.Color = (type == DragAxis.AxisZ) ? yellow : blue;

				float angle6 = 0f;

				while (angle6 <= 6.38136f)
				{
					Vec3 point6 = center + rotation * (new Vec3(MathFunctions.Sin(angle6), MathFunctions.Cos(angle6), 0f) * radius);
					if (angle6 != 0f && DistanceToCamera(point6) <= cameraDistance)
						Engine.Utils.DebugGeometry.Instance.AddLine(lastPoint, point6);
					lastPoint = point6;
					angle6 += 0.09817477f;
				}

				Engine.Utils.DebugGeometry.Instance.DepthTest = true;
			}

			private struct HandleSnapshot
			{
				public Vec3 Position;
				public Quat Rotation;
			}

			/// <summary>
			/// AxisX, AxisY and AxisZ are the rings about those axes, Screen the outer view ring, and
			/// Selected the filled disc.
			/// </summary>
			private enum DragAxis : int
			{
				/// <summary>
				/// PickHandle returns None when no handle is under the cursor, and OnRender then
				/// falls back to LastPickedRing.
				/// </summary>
				None = 0,
				AxisX = 1,
				AxisY = 2,
				AxisZ = 3,
				Screen = 4,
				Selected = 5,
			}
		}
	}
}
