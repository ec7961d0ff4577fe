/*
 * Implements a check box as a container that switches between two child buttons, one shown while
 * checked and one while unchecked. Clicking the visible button flips Checked. That updates which
 * button is visible and raises CheckedChange, and then Click is raised. Assigning either button
 * property unhooks and removes the old child, adds the new one if it has no parent, and resyncs
 * visibility. Detaching a child clears its matching field.
 */
using System.ComponentModel;
using System.Drawing;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.UISystem;

namespace Engine.UISystem
{
	/// <summary>
	/// Defines a check box widget.
	/// </summary>
	public class ECheckBox : EControl
	{
		EButton checkedButton;
		EButton uncheckedButton;

		bool _checked;

		////////////////////////////////////////

		public delegate void ClickDelegate( ECheckBox sender );
		[LogicSystemBrowsable( true )]
		public event ClickDelegate Click;

		public delegate void CheckedChangeDelegate( ECheckBox sender );
		[LogicSystemBrowsable( true )]
		public event CheckedChangeDelegate CheckedChange;

		////////////////////////////////////////

		[Serialize]
		[Browsable( false )]
		public EButton CheckedButton
		{
			get { return checkedButton; }
			set
			{
				if( checkedButton != null )
				{
					checkedButton.Click -= checkedButton_Click;
					Controls.Remove( checkedButton );
				}
				checkedButton = value;
				if( checkedButton != null )
				{
					// A button that already has a parent is not added again, but it is still
					// hooked to this box's click handler.
					if( checkedButton.Parent == null )
						Controls.Add( checkedButton );
					checkedButton.Click += checkedButton_Click;
				}
				UpdateControlVisibility();
			}
		}

		[Serialize]
		[Browsable( false )]
		public EButton UncheckedButton
		{
			get { return uncheckedButton; }
			set
			{
				if( uncheckedButton != null )
				{
					uncheckedButton.Click -= uncheckedButton_Click;
					Controls.Remove( uncheckedButton );
				}
				uncheckedButton = value;
				if( uncheckedButton != null )
				{
					if( uncheckedButton.Parent == null )
						Controls.Add( uncheckedButton );
					uncheckedButton.Click += uncheckedButton_Click;
				}
				UpdateControlVisibility();
			}
		}

		void checkedButton_Click( object sender )
		{
			// This button is visible only while Checked is true, so a click on it unchecks the
			// box. CheckedChange fires inside the setter, before Click.
			Checked = false;
			if( Click != null )
				Click( this );
		}

		void uncheckedButton_Click( object sender )
		{
			Checked = true;
			if( Click != null )
				Click( this );
		}

		[Serialize]
		[DefaultValue( false )]
		[Category( "Check Box" )]
		[LogicSystemBrowsable( true )]
		public bool Checked
		{
			get { return _checked; }
			set
			{
				// Assigning the current value returns early, so visibility is not touched and
				// CheckedChange is not raised.
				if( _checked == value )
					return;
				_checked = value;
				UpdateControlVisibility();

				if( CheckedChange != null )
					CheckedChange( this );
			}
		}

		public override bool Enable
		{
			get { return base.Enable; }
			set
			{
				base.Enable = value;
				// Both buttons copy the box's Enable value after the base setter runs.
				if( checkedButton != null )
					checkedButton.Enable = Enable;
				if( uncheckedButton != null )
					uncheckedButton.Enable = Enable;
			}
		}

		void UpdateControlVisibility()
		{
			if( checkedButton != null )
				checkedButton.Visible = Checked;
			if( uncheckedButton != null )
				uncheckedButton.Visible = !Checked;
		}

		protected override void OnAttach()
		{
			base.OnAttach();
			// Reapplies visibility on attach so the buttons match the current Checked value.
			UpdateControlVisibility();
		}

		protected override Image OnGetEditorIcon()
		{
			return global::UISystem.Properties.Resources.GetBitmapTwo();
		}

		protected override StandardChildSlotItem[] OnGetStandardChildSlots()
		{
			return new StandardChildSlotItem[]
			{
				new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "QwBoAGUAYwBrAGUAZABCAHUAdAB0AG8AbgA=" ), CheckedButton ),
				new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "VQBuAGMAaABlAGMAawBlAGQAQgB1AHQAdABvAG4A" ), UncheckedButton ),
			};
		}

		protected override void OnControlDetach( EControl control )
		{
			base.OnControlDetach( control );

			// Clears the field directly instead of going through the setter, so Controls.Remove is
			// not called again for a child that is already detaching.
			if( control == CheckedButton )
				checkedButton = null;
			if( control == UncheckedButton )
				uncheckedButton = null;
		}
	}
}
