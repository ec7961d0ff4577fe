/*
 * Holds the gizmo snap switches and step sizes as static fields, each bound by a Config attribute
 * to a key in the Gizmo section.
 */
using System.Drawing.Design;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace EditorBase
{
	public static class GizmoConfig
	{
		[Config( "Gizmo", "snapMove" )]
		public static bool snapMove;
		[Config( "Gizmo", "snapRotate" )]
		public static bool snapRotate;
		[Config( "Gizmo", "snapScale" )]
		public static bool snapScale;
		[Config( "Gizmo", "snapMoveValue" )]
		public static float snapMoveValue = 1.0f;
		[Config( "Gizmo", "snapRotateValue" )]
		public static Degree snapRotateValue = new Degree( 5.0f );
		/// <summary>
		/// Stored as a fraction; the options leaf shows it as a percent, so 0.1 appears as 10.
		/// </summary>
		[Config( "Gizmo", "snapScaleValue" )]
		public static float snapScaleValue = 0.1f;
	}
}
