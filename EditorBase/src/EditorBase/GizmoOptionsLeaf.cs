/*
 * Options page for the gizmo snap steps: the constructor copies them from GizmoConfig into local
 * fields, the grid-facing properties edit only those fields, and OnOK writes them back, so edits
 * reach the config only when OnOK runs.
 */
using System.ComponentModel;
using System.Drawing;
using Engine.MathEx;
using Engine.UISystem;

namespace EditorBase
{
	public class GizmoOptionsLeaf : OptionsLeaf
	{
		float moveSnapValue;
		float rotateSnapValue;
		float scaleSnapValue;

		public GizmoOptionsLeaf()
		{
			moveSnapValue = GizmoConfig.snapMoveValue;
			// Casting the Degree gives its value in degrees, matching the RotateSnap display name.
			rotateSnapValue = (float)GizmoConfig.snapRotateValue;
			// Shows scale as a percent; the ToString and Parse round trip limits the product to
			// the digits ToString prints.
			scaleSnapValue = float.Parse( ( GizmoConfig.snapScaleValue * 100.0f ).ToString() );
		}

		[System.ComponentModel.DefaultValue( 1.0f )]
		[System.ComponentModel.DisplayName( "Move Snap" )]
		[System.ComponentModel.Category( "Snap" )]
		public float MoveSnap
		{
			get { return moveSnapValue; }
			set { moveSnapValue = value; }
		}

		[System.ComponentModel.DisplayName( "Rotate Snap (degrees)" )]
		[System.ComponentModel.DefaultValue( 5.0f )]
		[System.ComponentModel.Category( "Snap" )]
		public float RotateSnap
		{
			get { return rotateSnapValue; }
			set { rotateSnapValue = value; }
		}

		[System.ComponentModel.DisplayName( "Scale Snap (%)" )]
		[System.ComponentModel.DefaultValue( 10.0f )]
		[System.ComponentModel.Category( "Snap" )]
		public float ScaleSnap
		{
			get { return scaleSnapValue; }
			set { scaleSnapValue = value; }
		}

		public override string ToString()
		{
			return "Gizmo";
		}

		protected internal override Image GetImage()
		{
			return Properties.Resources.move32;
		}

		protected internal override void OnOK()
		{
			GizmoConfig.snapMoveValue = moveSnapValue;
			GizmoConfig.snapRotateValue = new Degree( rotateSnapValue );
			// Turns the percent back into a fraction; for example, 10 becomes 0.1.
			GizmoConfig.snapScaleValue = scaleSnapValue / 100.0f;

			// Base OnOK runs only after GizmoConfig already holds the new values.
			base.OnOK();
		}
	}
}
