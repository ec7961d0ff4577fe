/*
 * Implements a scroll bar control that keeps a float Value within ValueRange and raises
 * ValueChange whenever Value is assigned. A left press inside the control's unit rectangle sets
 * barPressed and captures the mouse. While the control is enabled, that press and each later mouse
 * move map the pointer position to a new Value, until the left button is released. The Vertical,
 * ValueRange, Value and BarControl setters, as well as resize and attach, all call UpdateControls
 * to match the current state. The bar control is held as a child and cleared when it is detached.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using Engine;
using Engine.MathEx;
using Engine.UISystem;

namespace Engine.UISystem
{
	/// <summary>
	/// Defines scroll bar control. 
	/// </summary>
	public partial class EScrollBar : EControl
	{
		bool vertical;

		[LogicSystemBrowsableAttribute( true )]
		public event ValueChangeDelegate ValueChange;

		float scrollValue;

		Range valueRange = new Range( 0, 1 );

		EControl barControl;
		/// <summary>
		/// True between a left press this control handled and the matching left release; it gates
		/// dragging in OnMouseMove.
		/// </summary>
		bool barPressed;

		[Category( "Scroll Bar" )]
		[DefaultValue( false )]
		[Serialize]
		public bool Vertical
		{
			get { return vertical; }
			set
			{
				vertical = value;
				UpdateControls();
			}
		}

		[Serialize]
		[DefaultValue( typeof( Range ), "0 1" )]
		[Category( "Scroll Bar" )]
		public Range ValueRange
		{
			get { return valueRange; }
			set
			{
				valueRange = value;
				UpdateControls();
			}
		}

		[Category( "Scroll Bar" )]
		[DefaultValue( 0.0f )]
		[Serialize]
		public float Value
		{
			get { return scrollValue; }
			set
			{
				// Clamping to valueRange happens only while the control has a parent; without one
				// any value is stored as given.
				scrollValue = value;
				EControl parent = Parent;
				if( parent != null )
				{
					if( scrollValue < valueRange.Minimum )
						scrollValue = valueRange.Minimum;
					if( scrollValue > valueRange.Maximum )
						scrollValue = valueRange.Maximum;
				}
				UpdateControls();
				// Fires on every assignment, even when the value did not change.
				if( ValueChange != null )
					ValueChange( this );
			}
		}

		[Serialize]
		[Browsable( false )]
		public EControl BarControl
		{
			get { return barControl; }
			set
			{
				// The old bar leaves Controls before it is replaced; a new bar is added only if it
				// has no parent yet.
				if( barControl != null )
					Controls.Remove( barControl );
				barControl = value;
				if( barControl != null && barControl.Parent == null )
					Controls.Add( barControl );
				UpdateControls();
			}
		}

		public override bool Enable
		{
			get { return base.Enable; }
			set
			{
				base.Enable = value;
				EControl control = BarControl;
				if( control != null )
				{
					// Keeps the bar's enabled state in step with the scroll bar.
					control.Enable = Enable;
				}
			}
		}

		protected override void OnResize()
		{
			base.OnResize();
			UpdateControls();
		}

		protected internal override bool OnMouseDown( MouseButtons button )
		{
			if( button == MouseButtons.Left )
			{
				// MousePosition is tested against the unit rectangle, so only presses within 0..1
				// on both axes start a drag.
				Rect screenRect = new Rect( 0, 0, 1, 1 );
				if( screenRect.IsContainsPoint( MousePosition ) )
				{
					if( Enable )
					{
						barPressed = true;
						Capture = true;
						UpdateValueByMousePosition();
						return true;
					}
				}
			}

			return base.OnMouseDown( button );
		}

		protected internal override bool OnMouseUp( MouseButtons button )
		{
			if( button == MouseButtons.Left )
			{
				if( barPressed )
				{
					Capture = false;
					barPressed = false;
					return true;
				}
			}

			return base.OnMouseUp( button );
		}

		protected override bool OnMouseMove()
		{
			bool result = base.OnMouseMove();
			if( barPressed )
			{
				if( Enable )
					UpdateValueByMousePosition();
			}
			return result;
		}

		void UpdateValueByMousePosition()
		{
			Rect rectForBar = GetScreenRectangle();
			{
				rectForBar.LeftTop = rectForBar.LeftTop * ControlsWorld.Instance.ScreenTextureBaseSize;
				rectForBar.RightBottom = rectForBar.RightBottom * ControlsWorld.Instance.ScreenTextureBaseSize;
			}

			float val;
			if( !vertical )
			{
				Vec2 mouse = MousePosition;
				val = mouse.X - 0.5f;
				// Scaling by length / (length - thickness) stretches the middle so that the ends
				// reach the range limits. For example, a 200x20 rectangle gives a factor of about
				// 1.11, and mouse X 0.95 gives 0.5 + 0.45 * 1.11 = 1.0, which is Maximum.
				val = val * ( rectForBar.Size.X / ( rectForBar.Size.X - rectForBar.Size.Y ) );
				val += 0.5f;
			}
			else
			{
				Vec2 mouse = MousePosition;
				val = mouse.Y - 0.5f;
				val = val * ( rectForBar.Size.Y / ( rectForBar.Size.Y - rectForBar.Size.X ) );
				val += 0.5f;
			}

			// val is not clamped here; the Value setter clamps it when a parent exists.
			Value = valueRange.Minimum + val * ( valueRange.Maximum - valueRange.Minimum );
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			UpdateControls();
		}

		protected override Image OnGetEditorIcon()
		{
			return global::UISystem.Properties.Resources.GetBitmapSeven();
		}

		protected override StandardChildSlotItem[] OnGetStandardChildSlots()
		{
			return new StandardChildSlotItem[] { new StandardChildSlotItem( global::StringHelpers.DecodeBase64Unicode( "QgBhAHIAQwBvAG4AdAByAG8AbAA=" ), BarControl ) };
		}

		protected override void OnControlDetach( EControl control )
		{
			base.OnControlDetach( control );
			// Clearing through the setter also runs UpdateControls.
			if( control == BarControl )
				BarControl = null;
		}
	}
}
