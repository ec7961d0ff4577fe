/*
 * Turns a mouse drag on the scale handle into a scale factor for every selected object.
 * OnMouseMove measures how far the mouse has moved from DragAnchor in pixels, projects that along
 * the on-screen direction of each active axis, applies sensitivity and snapping, and maps the
 * result to a factor. ScaleObjects then multiplies the starting scales kept in Handles by that
 * factor. RestoreOldPositions puts back the starting positions and scales from the same list.
 * Handles is indexed alongside Instance.Objects, so it needs an entry for each object.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Engine;
using Engine.FileSystem;
using Engine.Renderer;
using Engine.MathEx;
using WeifenLuo.WinFormsUI.Docking;

namespace EditorBase
{
	/// <summary>
	/// Gizmo is a tool for edit objects with help gizmo interface.
	/// </summary>
	public abstract partial class Gizmo
	{

		#region Scale

		partial class TransformHandle : GizmoPart
		{
			/// <summary>
			/// Copies back both position and scale from the matching Handles entry, undoing
			/// whatever the drag has applied so far.
			/// </summary>
			void RestoreOldPositions()
			{
				for( int n = 0; n < Instance.Objects.Count; n++ )
				{
					Instance.Objects[ n ].Position = Handles[ n ].Position;
					Instance.Objects[ n ].Scale = Handles[ n ].Scale;
				}
			}

			void ScaleObjects( Vec3 target )
			{
				for( int n = 0; n < Instance.Objects.Count; n++ )
				{
					// Inactive axes keep a factor of 1, so a target of (2,2,2) with only X active
					// gives (2,1,1).
					Vec3 scale = new Vec3(
						ActiveAxes.X ? target.X : 1,
						ActiveAxes.Y ? target.Y : 1,
						ActiveAxes.Z ? target.Z : 1 );
					// The drawn handle stretches by the same masked scale.
					AppliedScale = scale;

					// Scales from the saved starting scale rather than the current one, so
					// repeated mouse moves replace each other instead of compounding.
					Instance.Objects[ n ].Scale = Handles[ n ].Scale * scale;
				}
			}

			public override void OnMouseMove( Vec2 mouse )
			{
				base.OnMouseMove( mouse );

				if( EngineApp.Instance.MouseRelativeMode )
					return;
				if( !isMoved )
					return;

				const float mouseSensitivity = 0.01f;

				Camera camera = RendererWorld.Instance.DefaultCamera;

				Vec2 mouseDelta = mouse - DragDelta;
				Ray ray = RendererWorld.Instance.DefaultCamera.GetCameraToViewportRay( mouseDelta );

				Vec3 position = Origin;
				float size = ComputeHandleSize();
				if( size == 0 )
					return;

				Vec3 endX1 = position + GetObjectRotation() * new Vec3( size, 0, 0 );
				Vec3 endX2 = position - GetObjectRotation() * new Vec3( size, 0, 0 );
				// Of the two ends of each axis, the one nearer the camera is used as that axis's
				// on-screen direction.
				Vec3 endX = DistanceToCamera( endX1 ) < DistanceToCamera( endX2 ) ? endX1 : endX2;

				Vec3 endY1 = position + GetObjectRotation() * new Vec3( 0, size, 0 );
				Vec3 endY2 = position - GetObjectRotation() * new Vec3( 0, size, 0 );
				Vec3 endY = DistanceToCamera( endY1 ) < DistanceToCamera( endY2 ) ? endY1 : endY2;

				Vec3 endZ1 = position + GetObjectRotation() * new Vec3( 0, 0, size );
				Vec3 endZ2 = position - GetObjectRotation() * new Vec3( 0, 0, size );
				Vec3 endZ = DistanceToCamera( endZ1 ) < DistanceToCamera( endZ2 ) ? endZ1 : endZ2;

				float delta = 0;

				// A NaN ray direction stops the update before any scale is applied.
				if( float.IsNaN( ray.Direction.X ) )
					return;

				Vec2 viewportSize = new Vec2( EngineApp.Instance.VideoMode.Size.X, EngineApp.Instance.VideoMode.Size.Y );
				// Y is negated in the angle below so that moving the mouse up on screen counts as
				// a positive direction.
				Vec2 mouseOffset = ( mouse - DragAnchor ) * viewportSize;
				float mouseAngle = MathFunctions.ATan( -mouseOffset.Y, mouseOffset.X );

				// With all three axes active, only vertical movement counts: moving up 100 pixels
				// gives a delta of 100 before sensitivity is applied.
				if( ActiveAxes.CountSetFlags() == 3 )
				{
					delta = mouse.Y - DragAnchor.Y;
					delta *= -1;
					delta *= EngineApp.Instance.VideoMode.Size.Y;
				}
				else
				{
					Vec2 screenPosition = camera.ProjectToScreenCoordinates( Origin ) * viewportSize;

					// A zero screen coordinate is treated as a failed projection, and that check
					// skips the origin or the axis.
					if( screenPosition.X != 0 && screenPosition.Y != 0 )
					{
						delta = 0;

						if( ActiveAxes.X )
						{
							Vec2 arrowScreen = camera.ProjectToScreenCoordinates( endX );
							if( arrowScreen.X != 0 && arrowScreen.Y != 0 )
							{
								arrowScreen = arrowScreen * viewportSize;
								Vec2 arrowStep = arrowScreen - screenPosition;
								float arrowAngle = MathFunctions.ATan( -arrowStep.Y, arrowStep.X );
								float angle = MathFunctions.RadiansNormalize360( mouseAngle - arrowAngle );
								// The cosine projects the mouse offset onto the axis direction, so
								// a 100-pixel drag at 60° to the axis adds 50.
								delta += MathFunctions.Cos( angle ) * mouseOffset.Length();
							}
						}

						if( ActiveAxes.Y )
						{
							Vec2 arrowScreen = camera.ProjectToScreenCoordinates( endY );
							if( arrowScreen.X != 0 && arrowScreen.Y != 0 )
							{
								arrowScreen = arrowScreen * viewportSize;
								Vec2 arrowStep = arrowScreen - screenPosition;
								float arrowAngle = MathFunctions.ATan( -arrowStep.Y, arrowStep.X );
								float angle = MathFunctions.RadiansNormalize360( mouseAngle - arrowAngle );
								delta += MathFunctions.Cos( angle ) * mouseOffset.Length();
							}
						}

						if( ActiveAxes.Z )
						{
							Vec2 arrowScreen = camera.ProjectToScreenCoordinates( endZ );
							if( arrowScreen.X != 0 && arrowScreen.Y != 0 )
							{
								arrowScreen = arrowScreen * viewportSize;
								Vec2 arrowStep = arrowScreen - screenPosition;
								float arrowAngle = MathFunctions.ATan( -arrowStep.Y, arrowStep.X );
								float angle = MathFunctions.RadiansNormalize360( mouseAngle - arrowAngle );
								delta += MathFunctions.Cos( angle ) * mouseOffset.Length();
							}
						}
					}
				}

				delta *= mouseSensitivity;

				// Rounds to the nearest multiple of the snap step. With a step of 0.5 and a delta
				// of 0.8: (0.8+0.25)/0.5 = 2.1, which truncates to 2 and gives 1.0, so the factor
				// is 2.
				if( delta > 0 )
				{
					float snapScale = Instance.OnGetSnapScale();
					if( snapScale != 0 )
					{
						delta += snapScale / 2;
						delta /= snapScale;
						delta = (int)delta;
						delta *= snapScale;
					}
					delta += 1;
				}
				else
				{
					float snapScale = Instance.OnGetSnapScale();
					if( snapScale != 0 )
					{
						delta -= snapScale / 2;
						delta /= snapScale;
						delta = (int)delta;
						delta *= snapScale;
					}
					// Shrinking is reciprocal: a delta of -1 gives 1/(1+1) = 0.5, the inverse of
					// the growth from +1. The factor stays positive, and a delta of 0 gives 1.
					delta = 1 / ( 1 - delta );
				}

				// The factor is uniform here; ScaleObjects masks it down to the active axes.
				ScaleObjects( new Vec3( delta, delta, delta ) );
			}

		}

		#endregion

	}

}
