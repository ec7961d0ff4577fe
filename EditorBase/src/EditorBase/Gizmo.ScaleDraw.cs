/*
 * Draws the scale handle of the gizmo with debug geometry when at least one selected object allows
 * scaling. Three axis lines start at the objects' center, follow the object rotation and point
 * toward whichever end is nearer the camera. Each tip gets a pair of spheres, and each pair of
 * axes gets short connecting lines. Axes that are dragged, or hovered when no drag is in progress,
 * turn yellow, and a translucent triangle or quad marks a uniform or two-axis selection. Depth
 * testing is switched off for all of this drawing and switched back on at the end.
 */
using System.Collections.Generic;

using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.Utils;

namespace EditorBase
{
	public abstract partial class Gizmo
	{
		private partial class TransformHandle : GizmoPart
		{
			public override void OnRender()
			{
				base.OnRender();

				if( !Gizmo.Instance.AnyObjectAllowsScale() )
					return;

				ColorValue yellow = new ColorValue( 1, 1, 0 );
				ColorValue red = new ColorValue( 1, 0, 0 );
				ColorValue green = new ColorValue( 0, 1, 0 );
				ColorValue blue = new ColorValue( 0, 0, 1 );

				AxisMask axes;
				if( isMoved )
				{
					axes = ActiveAxes;
				}
				else
				{
					// When not dragging, hover takes priority; if the cursor is over no axis, the
					// stored ActiveAxes are shown instead.
					axes = HitTestAxes();
					if( axes.CountSetFlags() == 0 )
						axes = ActiveAxes;
				}

				Vec3 position = Gizmo.Instance.GetObjectsCenter();
				// A zero handle size leaves nothing visible to draw, so the method returns before
				// depth testing is changed.
				float size = ComputeHandleSize();
				if( size == 0 )
					return;

				// While dragging, the axes are stretched by AppliedScale so the handle follows the
				// scale being applied; otherwise every axis keeps its full length.
				Vec3 scale;
				if( isMoved )
					scale = AppliedScale;
				else
					scale = new Vec3( 1, 1, 1 );

				// The handle is drawn without depth testing so scene geometry cannot hide it. Any
				// return added after this line must restore DepthTest first.
				DebugGeometry.Instance.DepthTest = false;

				Vec3 xPositive = position + GetObjectRotation() * new Vec3( size, 0, 0 );
				Vec3 xNegative = position - GetObjectRotation() * new Vec3( size, 0, 0 );
				// Of the two opposite tips, the one nearer the camera is kept, so the axis flips
				// to face the viewer as the camera moves around. For example, if the positive X
				// tip is 9 units away and the negative one is 11, the positive tip is used.
				Vec3 xEnd = DistanceToCamera( xPositive ) < DistanceToCamera( xNegative ) ? xPositive : xNegative;
				Vec3 xAxis = ( xEnd - position ) * scale.X;

				Vec3 yPositive = position + GetObjectRotation() * new Vec3( 0, size, 0 );
				Vec3 yNegative = position - GetObjectRotation() * new Vec3( 0, size, 0 );
				Vec3 yEnd = DistanceToCamera( yPositive ) < DistanceToCamera( yNegative ) ? yPositive : yNegative;
				Vec3 yAxis = ( yEnd - position ) * scale.Y;

				Vec3 zPositive = position + GetObjectRotation() * new Vec3( 0, 0, size );
				Vec3 zNegative = position - GetObjectRotation() * new Vec3( 0, 0, size );
				Vec3 zEnd = DistanceToCamera( zPositive ) < DistanceToCamera( zNegative ) ? zPositive : zNegative;
				Vec3 zAxis = ( zEnd - position ) * scale.Z;

				//X axis
				DebugGeometry.Instance.Color = ( axes.X && axes.CountSetFlags() != 3 ) ? yellow : red;
				// The single-axis line is yellow only when its axis is selected and not all three
				// are. With all three selected, the connecting lines and the triangle show the
				// selection instead.
				DebugGeometry.Instance.AddLine( position, position + xAxis );
				DebugGeometry.Instance.Color = red;
				// Two spheres of radius size/80 and size/40 are drawn at the same tip.
				DebugGeometry.Instance.AddSphere( new Sphere( position + xAxis, size / 80f ), 4 );
				DebugGeometry.Instance.AddSphere( new Sphere( position + xAxis, size / 40f ), 4 );

				DebugGeometry.Instance.Color = ( axes.X && axes.Y ) ? yellow : red;
				// Each line runs from 70% or 50% along this axis to the midpoint between the same
				// fractions of both axes. With size 1, X along (1,0,0) and Y along (0,1,0), the
				// first line goes from (0.7,0,0) to (0.35,0.35,0). The matching lines drawn from
				// the other axis meet it there.
				DebugGeometry.Instance.AddLine( position + xAxis * 0.7f, position + ( xAxis * 0.7f + yAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + xAxis * 0.5f, position + ( xAxis * 0.5f + yAxis * 0.5f ) / 2.0f );

				DebugGeometry.Instance.Color = ( axes.X && axes.Z ) ? yellow : red;
				DebugGeometry.Instance.AddLine( position + xAxis * 0.7f, position + ( xAxis * 0.7f + zAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + xAxis * 0.5f, position + ( xAxis * 0.5f + zAxis * 0.5f ) / 2.0f );

				//Y axis
				DebugGeometry.Instance.Color = ( axes.Y && axes.CountSetFlags() != 3 ) ? yellow : green;
				DebugGeometry.Instance.AddLine( position, position + yAxis );
				DebugGeometry.Instance.Color = green;
				DebugGeometry.Instance.AddSphere( new Sphere( position + yAxis, size / 80f ), 4 );
				DebugGeometry.Instance.AddSphere( new Sphere( position + yAxis, size / 40f ), 4 );

				DebugGeometry.Instance.Color = ( axes.Y && axes.X ) ? yellow : green;
				DebugGeometry.Instance.AddLine( position + yAxis * 0.7f, position + ( yAxis * 0.7f + xAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + yAxis * 0.5f, position + ( yAxis * 0.5f + xAxis * 0.5f ) / 2.0f );

				DebugGeometry.Instance.Color = ( axes.Y && axes.Z ) ? yellow : green;
				DebugGeometry.Instance.AddLine( position + yAxis * 0.7f, position + ( yAxis * 0.7f + zAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + yAxis * 0.5f, position + ( yAxis * 0.5f + zAxis * 0.5f ) / 2.0f );

				//Z axis
				DebugGeometry.Instance.Color = ( axes.Z && axes.CountSetFlags() != 3 ) ? yellow : blue;
				DebugGeometry.Instance.AddLine( position, position + zAxis );
				DebugGeometry.Instance.Color = blue;
				DebugGeometry.Instance.AddSphere( new Sphere( position + zAxis, size / 80f ), 4 );
				DebugGeometry.Instance.AddSphere( new Sphere( position + zAxis, size / 40f ), 4 );

				DebugGeometry.Instance.Color = ( axes.Z && axes.X ) ? yellow : blue;
				DebugGeometry.Instance.AddLine( position + zAxis * 0.7f, position + ( zAxis * 0.7f + xAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + zAxis * 0.5f, position + ( zAxis * 0.5f + xAxis * 0.5f ) / 2.0f );

				DebugGeometry.Instance.Color = ( axes.Z && axes.Y ) ? yellow : blue;
				DebugGeometry.Instance.AddLine( position + zAxis * 0.7f, position + ( zAxis * 0.7f + yAxis * 0.7f ) / 2.0f );
				DebugGeometry.Instance.AddLine( position + zAxis * 0.5f, position + ( zAxis * 0.5f + yAxis * 0.5f ) / 2.0f );

				//selected plane or uniform scale
				if( axes.CountSetFlags() >= 2 )
				{
					DebugGeometry.Instance.Color = new ColorValue( 1, 1, 0, 0.4f );
					List<Vec3> vertices = new List<Vec3>();
					List<int> indices = new List<int>();

					// With all three axes selected, the fill is a triangle through the 50% points
					// of each axis.
					if( axes.CountSetFlags() == 3 )
					{
						vertices.Add( position + xAxis * 0.5f );
						vertices.Add( position + yAxis * 0.5f );
						vertices.Add( position + zAxis * 0.5f );
						indices.Add( 0 );
						indices.Add( 1 );
						indices.Add( 2 );
					}
					else
					{
						Vec3 firstAxis;
						Vec3 secondAxis;
						// X and Y, or X and Z, use X as the first axis. If X is not set, the pair
						// is taken to be Y and Z.
						if( axes.X )
						{
							firstAxis = xAxis;
							secondAxis = axes.Y ? yAxis : zAxis;
						}
						else
						{
							firstAxis = yAxis;
							secondAxis = zAxis;
						}

						// These four points are the corners of the band between the 50% and 70%
						// lines, and the two triangles 0-1-2 and 2-3-0 fill it.
						vertices.Add( position + firstAxis * 0.5f );
						vertices.Add( position + firstAxis * 0.7f );
						vertices.Add( position + secondAxis * 0.7f );
						vertices.Add( position + secondAxis * 0.5f );
						indices.Add( 0 );
						indices.Add( 1 );
						indices.Add( 2 );
						indices.Add( 2 );
						indices.Add( 3 );
						indices.Add( 0 );
					}

					DebugGeometry.Instance.AddVertexIndexBuffer( vertices, indices, Mat4.Identity, true, false );
				}

				// Depth testing is restored so that later debug drawing is depth-tested again.
				DebugGeometry.Instance.DepthTest = true;
			}
		}
	}
}
