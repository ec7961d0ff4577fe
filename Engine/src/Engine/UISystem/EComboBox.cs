/*
 * A drop-down selection control built from three child controls: an item button that shows the
 * current text, a down button, and a list control that is kept hidden and top-most. The selection
 * is an index into an owned item collection. Selection changes made through SelectedIndex or
 * SelectedItem pass through OnSelectedIndexChange, which copies the item's text to Text and the
 * item button and then raises SelectedIndexChange. The nested collection shifts the owner's index
 * field directly on insert or remove so it keeps pointing at the same item, and it calls
 * OnDownButtonMouseDown(null) when the list is visible. OnTick hides and rebuilds the list
 * whenever the control's screen position or size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Engine;
using Engine.MathEx;

namespace Engine.UISystem
{
	public partial class EComboBox : EControl
	{
		/// <summary>
		/// The item button is disabled on every assignment and attach, so it only displays the
		/// selected text.
		/// </summary>
		EButton itemButton;
		EButton downButton;
		EControl downListControl;

		/// <summary>
		/// A value of -1 means no selection; any other value is an index into items.
		/// </summary>
		int selectedIndex = -1;
		ComboBoxItemCollection items;

		List<EButton> downListItemButtons = new List<EButton>();

		public EComboBox()
		{
			items = new ComboBoxItemCollection( this );
		}

		/// <summary>
		/// Occurs when the <see cref="SelectedIndex"/> property value has changed.
		/// </summary>
		[LogicSystemBrowsable(true)]
		public delegate void SelectedIndexChangeDelegate( EComboBox sender );
		[LogicSystemBrowsable( true )]
		public event SelectedIndexChangeDelegate SelectedIndexChange;
		/// <summary>
		/// Text becomes empty when nothing is selected, and the item button is updated before the
		/// event is raised, so handlers already see the new text.
		/// </summary>
		protected virtual void OnSelectedIndexChange()
		{
			if( SelectedItem != null )
				Text = SelectedItem.ToString();
			else
				Text = "";

			if( itemButton != null )
				itemButton.Text = Text;

			if( SelectedIndexChange != null )
				SelectedIndexChange( this );
		}

		[Serialize]
		[Browsable( false )]
		[LogicSystemBrowsable( true )]
		public ComboBoxItemCollection Items
		{
			get { return items; }
		}

		[Browsable( false )]
		[LogicSystemBrowsable( true )]
		public object SelectedItem
		{
			get
			{
				if( selectedIndex == -1 )
					return null;
				return items[ selectedIndex ];
			}
			set
			{
				// IndexOf gives -1 for an object not in the list, so assigning an unknown object
				// clears the selection. Unlike SelectedIndex, this raises the event even when the
				// index is unchanged.
				selectedIndex = items.IndexOf( value );
				OnSelectedIndexChange();
			}
		}

		[Browsable( false )]
		[DefaultValue( -1 )]
		[Category( "Combo Box" )]
		[LogicSystemBrowsable( true )]
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				// The valid range is -1 to Count-1. With three items, 3 throws, while -1 clears
				// the selection.
				if( value < -1 || value >= items.Count )
					throw new Exception( StringHelpers.DecodeBase64Unicode( "RQBDAG8AbQBiAG8AQgBvAHgAOgAgAFMAZQBsAGUAYwB0AGUAZABJAG4AZABlAHgAOgAgAFMAZQB0ACAAaQBuAHYAYQBsAGkAZAAgAHYAYQBsAHUAZQA=" ) );
				if( selectedIndex != value )
				{
					selectedIndex = value;
					OnSelectedIndexChange();
				}
			}
		}

		[Serialize]
		[Browsable( false )]
		public EButton ItemButton
		{
			get { return itemButton; }
			set
			{
				// The old button is removed from the children before it is replaced. The new one
				// is added only if it has no parent yet.
				if( itemButton != null )
				{
					Controls.Remove( itemButton );
				}
				itemButton = value;

				if( itemButton != null )
				{
					if( itemButton.Parent == null )
						Controls.Add( itemButton );
					itemButton.Enable = false;
				}
			}
		}

		[Serialize]
		[Browsable( false )]
		public EButton DownButton
		{
			get { return downButton; }
			set { SetDownButton( value ); }
		}

		[Browsable( false )]
		[Serialize]
		public EControl DownListControl
		{
			get { return downListControl; }
			set
			{
				if( downListControl != null )
				{
					Controls.Remove( downListControl );
				}
				downListControl = value;
				if( downListControl != null )
				{
					// The list takes the combo box's enabled state and starts hidden and top-most.
					downListControl.Enable = Enable;
					if( downListControl.Parent == null )
						Controls.Add( downListControl );
					downListControl.Visible = false;
					downListControl.TopMost = true;
				}
			}
		}

		/// <summary>
		/// Click handler for the list's item buttons. It calls OnDownButtonMouseDown(null) first,
		/// then reads the item index from UserData. A button without UserData, or whose index is at
		/// or past Count, leaves the selection unchanged.
		/// </summary>
		void OnButtonMouseDownSelected( object sender )
		{
			OnDownButtonMouseDown( null );

			EButton button = (EButton)sender;

			if( button.UserData == null )
				return;
			int index = (int)button.UserData;
			if( index >= items.Count )
				return;
			SelectedIndex = index;
		}

		protected internal override bool OnMouseDown( MouseButtons button )
		{
			// While capture is held and the list is open, a press outside the unit rectangle in
			// both the combo box's and the list's mouse coordinates calls
			// OnDownButtonMouseDown(null) and releases capture.
			if( Capture )
			{
				if( downListControl != null && downListControl.Visible )
				{
					Rect comboBoxRect = new Rect( 0, 0, 1, 1 );
					Rect downListRect = new Rect( 0, 0, 1, 1 );
					if( !comboBoxRect.IsContainsPoint( MousePosition ) && !downListRect.IsContainsPoint( DownListControl.MousePosition ) )
					{
						OnDownButtonMouseDown( null );
						Capture = false;
					}
				}
			}

			return base.OnMouseDown( button );
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			if( itemButton != null )
				itemButton.Enable = false;

			if( downButton != null )
				downButton.Visible = true;

			if( downListControl != null )
			{
				downListControl.Visible = false;
				downListControl.TopMost = true;
			}
		}

		protected override Image OnGetEditorIcon()
		{
			return global::UISystem.Properties.Resources.GetBitmapThree();
		}

		/// <summary>
		/// The screen position and size seen on the previous tick, compared each tick to detect
		/// movement.
		/// </summary>
		Vec2 oldPosition = new Vec2( 0, 0 );
		Vec2 oldSize = new Vec2( 0, 0 );

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			{
				Vec2 position = GetScreenPosition();
				Vec2 size = GetScreenSize();
				if( oldPosition != position || oldSize != size )
					if( downListControl != null )
					{
						downListControl.Visible = false;
						UpdateDownList();
					}

				oldPosition = position;
				oldSize = size;
			}
		}


		[LogicSystemBrowsable( true )]
		public class ComboBoxItemCollection : IList<object>
		{
			EComboBox owner;
			List<object> items = new List<object>();

			internal ComboBoxItemCollection( EComboBox owner )
			{
				this.owner = owner;
			}

			public EComboBox Owner
			{
				get { return owner; }
			}

			[LogicSystemBrowsable( true )]
			public int IndexOf( object item )
			{
				return items.IndexOf( item );
			}

			[LogicSystemBrowsable( true )]
			public void Insert( int index, object item )
			{
				items.Insert( index, item );
				// The selection follows its item to the new index.
				if( owner.selectedIndex >= index )
					owner.selectedIndex++;
				if( owner.DownListControl != null && owner.DownListControl.Visible )
					owner.OnDownButtonMouseDown( null );
			}

			[LogicSystemBrowsable( true )]
			public void RemoveAt( int index )
			{
				if( index < 0 || index >= items.Count )
					throw new Exception( StringHelpers.DecodeBase64Unicode( "RQBDAG8AbQBiAG8AQgBvAHgAOgAgAEkAdABlAG0AcwA6ACAAUgBlAG0AbwB2AGUAIABhAHQAIABpAG4AdgBhAGwAaQBkACAAaQBuAGQAZQB4AA==" ) );

				// The selection is adjusted before the item is removed, so the SelectedIndex range
				// check still uses the old Count. Removing the selected item moves the selection
				// back one and raises the event: with selection 2, removing 2 gives 1, and
				// removing a selected item 0 gives -1.
				if( owner.SelectedIndex == index )
					owner.SelectedIndex = index - 1;
				// A selection after the removed item follows its item.
				else if( owner.selectedIndex > index )
					owner.selectedIndex--;

				items.RemoveAt( index );

				if( owner.DownListControl != null && owner.DownListControl.Visible )
					owner.OnDownButtonMouseDown( null );
			}

			[LogicSystemBrowsable( true )]
			public object this[ int index ]
			{
				get { return items[ index ]; }
				set { throw new Exception( StringHelpers.DecodeBase64Unicode( "TgBvAHQAIABpAG0AcABsAGUAbQBlAG4AdABlAGQALgA=" ) ); }
			}

			[LogicSystemBrowsable( true )]
			public void Add( object item )
			{
				items.Add( item );
				if( owner.DownListControl != null && owner.DownListControl.Visible )
					owner.OnDownButtonMouseDown( null );
			}

			[LogicSystemBrowsable( true )]
			public void Clear()
			{
				// The selection is cleared before the items, so the event fires while the old
				// items still exist, and -1 always passes the range check.
				owner.SelectedIndex = -1;
				items.Clear();
				if( owner.DownListControl != null && owner.DownListControl.Visible )
					owner.OnDownButtonMouseDown( null );
			}

			public bool Contains( object item )
			{
				return items.Contains( item );
			}

			public void CopyTo( object[] array, int arrayIndex )
			{
				items.CopyTo( array, arrayIndex );
			}

			[LogicSystemBrowsable( true )]
			public int Count
			{
				get { return items.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			[LogicSystemBrowsable( true )]
			public bool Remove( object item )
			{
				// Returns false for an absent item instead of throwing, and otherwise goes through
				// RemoveAt, so the selection is adjusted the same way.
				int index = IndexOf( item );
				if( index == -1 )
					return false;
				RemoveAt( index );
				return true;
			}

			public IEnumerator<object> GetEnumerator()
			{
				return items.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return items.GetEnumerator();
			}
		}

		public override bool Enable
		{
			get { return base.Enable; }
			set
			{
				// The new state is passed to the down button and the list. The item button stays
				// disabled regardless.
				base.Enable = value;

				if( downButton != null )
					downButton.Enable = Enable;
				if( downListControl != null )
					downListControl.Enable = Enable;
			}
		}

		protected override EControl.StandardChildSlotItem[] OnGetStandardChildSlots()
		{
			// The slots are, in order, the item button, the down button and the list control.
			StandardChildSlotItem[] items = new StandardChildSlotItem[ 3 ];

			items[ 0 ] = new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "SQB0AGUAbQBCAHUAdAB0AG8AbgA=" ), ItemButton );
			items[ 1 ] = new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "RABvAHcAbgBCAHUAdAB0AG8AbgA=" ), DownButton );
			items[ 2 ] = new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "RABvAHcAbgBMAGkAcwB0AEMAbwBuAHQAcgBvAGwA" ), DownListControl );
			return items;
		}

		protected override void OnControlDetach( EControl control )
		{
			base.OnControlDetach( control );

			// When a child is detached, its reference is cleared through the property setter, so
			// no stale child stays in use.
			if( control == ItemButton )
				ItemButton = null;
			if( control == DownButton )
				DownButton = null;
			if( control == DownListControl )
				DownListControl = null;
		}
	}
}
