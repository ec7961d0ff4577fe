/*
 * Draws the move gizmo for the current selection: one line and arrow per axis, plus L-shaped
 * corner lines for each pair of axes. The hovered or active axes are drawn in yellow. When exactly
 * two axes are hit, a translucent square fills the plane between them. Every shape is placed at
 * the objects' center, sized by ComputeScale and turned by the reference rotation.
 */
#region Using Directives

using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;

#endregion

namespace EditorBase
{
	public abstract partial class Gizmo
	{
		partial class GizmoDebugDrawer : GizmoPart
		{
			#region Methods

			// draw functions

			public override void OnRender()
			{
				// The base part renders first, even when the early return below skips the gizmo.
				base.OnRender();

				if( !Gizmo.Instance.HavePositionModifies() )
					return;

				// The highlight colour is yellow, and the X, Y and Z axes use red, green and blue.
				ColorValue highlightColor = new ColorValue( 1.0f, 1.0f, 0.0f );
				ColorValue xColor = new ColorValue( 1.0f, 0.0f, 0.0f );
				ColorValue yColor = new ColorValue( 0.0f, 1.0f, 0.0f );
				ColorValue zColor = new ColorValue( 0.0f, 0.0f, 1.0f );

				AxisHit hit;
				// While dragging, the stored ActiveAxes decides the highlight, so moving off the axes
				// mid-drag keeps it.
				if( isMoved )
				{
					hit = ActiveAxes;
				}
				else
				{
					// When the cursor is over no axis, fall back to ActiveAxes rather than drawing
					// nothing highlighted.
					hit = ComputeAxisHit();
					if( hit.CountSetFlags() == 0 )
						hit = ActiveAxes;
				}

				Vec3 position = Gizmo.Instance.GetObjectsCenter();
				float length = ComputeScale();
				// This return comes before depth testing is turned off, so a zero scale never
				// leaves it disabled.
				if( length == 0 )
					return;

				// With the depth test off, the gizmo draws over scene geometry; it is turned back
				// on at the end.
				DebugGeometry.Instance.DepthTest = false;

				// The arrowhead is a quarter of the axis length, for example 0.5 when length is 2.
				float arrowSize = length / 4;
				Quat rotation = GetReferenceRotation();

				//X axis
				DebugGeometry.Instance.Color = hit.X ? highlightColor : xColor;
				// The line that can be highlighted runs from length/5 to length; for length 10
				// that is 2 to 10. The arrow after it always keeps the axis colour.
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( length / 5, 0, 0 ), position + rotation * new Vec3( length, 0, 0 ) );
				DebugGeometry.Instance.Color = xColor;
				DebugGeometry.Instance.AddArrow( position, position + rotation * new Vec3( length, 0, 0 ), arrowSize, true );

				DebugGeometry.Instance.Color = hit.X && hit.Y ? highlightColor : xColor;
				// Each axis draws one side of the square bracket for each plane it belongs to, at
				// length/3. A side turns yellow only when both axes of that plane are hit.
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( length / 3, 0, 0 ), position + rotation * new Vec3( length / 3, length / 3, 0 ) );

				DebugGeometry.Instance.Color = hit.X && hit.Z ? highlightColor : xColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( length / 3, 0, 0 ), position + rotation * new Vec3( length / 3, 0, length / 3 ) );

				//Y axis
				DebugGeometry.Instance.Color = hit.Y ? highlightColor : yColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, length / 5, 0 ), position + rotation * new Vec3( 0, length, 0 ) );
				DebugGeometry.Instance.Color = yColor;
				DebugGeometry.Instance.AddArrow( position, position + rotation * new Vec3( 0, length, 0 ), arrowSize, true );

				DebugGeometry.Instance.Color = hit.X && hit.Y ? highlightColor : yColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, length / 3, 0 ), position + rotation * new Vec3( length / 3, length / 3, 0 ) );

				DebugGeometry.Instance.Color = hit.Y && hit.Z ? highlightColor : yColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, length / 3, 0 ), position + rotation * new Vec3( 0, length / 3, length / 3 ) );

				//Z axis
				DebugGeometry.Instance.Color = hit.Z ? highlightColor : zColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, 0, length / 5 ), position + rotation * new Vec3( 0, 0, length ) );
				DebugGeometry.Instance.Color = zColor;
				DebugGeometry.Instance.AddArrow( position, position + rotation * new Vec3( 0, 0, length ), arrowSize, true );

				DebugGeometry.Instance.Color = hit.X && hit.Z ? highlightColor : zColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, 0, length / 3 ), position + rotation * new Vec3( length / 3, 0, length / 3 ) );

				DebugGeometry.Instance.Color = hit.Y && hit.Z ? highlightColor : zColor;
				DebugGeometry.Instance.AddLine( position + rotation * new Vec3( 0, 0, length / 3 ), position + rotation * new Vec3( 0, length / 3, length / 3 ) );

				//line plane
				if( hit.CountSetFlags() == 2 )
				{
					// Translucent yellow with alpha 0.4 lets the axes show through the plane fill.
					DebugGeometry.Instance.Color = new ColorValue( 1.0f, 1.0f, 0.0f, .4f );

					List<Vec3> arrow = new List<Vec3>();
					List<int> indices = new List<int>();

					Vec3 axis1, axis2;
					// With exactly two flags set, X being clear leaves only Y and Z,
					// which is the YZ plane.
					if( hit.X )
					{
						axis1 = Vec3.XAxis;
						axis2 = hit.Y ? Vec3.YAxis : Vec3.ZAxis;
					}
					else
					{
						axis1 = Vec3.YAxis;
						axis2 = Vec3.ZAxis;
					}

					// Multiplying by a uniform vector scales the unit axis to length/3, matching
					// the corner lines drawn above.
					axis1 = axis1 * new Vec3( length / 3, length / 3, length / 3 );
					axis2 = axis2 * new Vec3( length / 3, length / 3, length / 3 );

					// The corners go around the square in order. For length 3 on the XY plane,
					// before rotation, they are (0,0,0), (1,0,0), (1,1,0) and (0,1,0).
					arrow.Add( position );
					arrow.Add( position + rotation * axis1 );
					arrow.Add( position + rotation * ( axis1 + axis2 ) );
					arrow.Add( position + rotation * axis2 );

					// Two triangles, 0-1-2 and 2-3-0, cover the square.
					indices.Add( 0 );
					indices.Add( 1 );
					indices.Add( 2 );
					indices.Add( 2 );
					indices.Add( 3 );
					indices.Add( 0 );

					// The vertices are already in world space, so the identity matrix is passed.
					DebugGeometry.Instance.AddVertexIndexBuffer( arrow, indices, Mat4.Identity, true, false );
				}

				DebugGeometry.Instance.DepthTest = true;
			}

			#endregion
		}
	}
}
