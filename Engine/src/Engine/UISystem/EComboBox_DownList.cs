using Engine.MathEx;

namespace Engine.UISystem
{
	public partial class EComboBox
	{
		void SetDownButton( EButton button )
		{
			if( downButton != null )
			{
				downButton.MouseDown -= OnDownButtonMouseDown;
				Controls.Remove( downButton );
			}
			downButton = button;
			if( downButton != null )
			{
				if( downButton.Parent == null )
					Controls.Add( downButton );
				downButton.MouseDown += OnDownButtonMouseDown;
				downButton.Enable = Enable;
			}
		}

		/// <summary>
		/// Opens the drop-down list, or closes it when it is open. While the list is open the
		/// combo box holds the mouse capture, so that a press outside closes it.
		/// </summary>
		void OnDownButtonMouseDown( object sender )
		{
			if( downListControl == null )
				return;
			if( downListControl.Visible )
			{
				downListControl.Visible = false;
				Capture = false;
			}
			else
			{
				UpdateDownList();
				downListControl.Visible = true;
				Capture = true;
			}
		}

		/// <summary>
		/// Places the list under the combo box, one combo box height for each item, and fills it
		/// with a button for each item, whose UserData is the item's index. The list is hidden or
		/// about to open, so the capture of an open list is released.
		/// </summary>
		void UpdateDownList()
		{
			if( downListControl == null )
				return;
			Capture = false;

			foreach( EButton button in downListItemButtons )
				downListControl.Controls.Remove( button );
			downListItemButtons.Clear();

			downListControl.Position = new ScaleValue( ScaleType.Local, new Vec2( 0, 1 ) );
			downListControl.Size = new ScaleValue( ScaleType.Local, new Vec2( 1, items.Count ) );
			for( int n = 0; n < items.Count; n++ )
			{
				EButton button = new EButton();
				button.Text = items[ n ].ToString();
				button.UserData = n;
				button.Position = new ScaleValue( ScaleType.Local, new Vec2( 0, (float)n / items.Count ) );
				button.Size = new ScaleValue( ScaleType.Local, new Vec2( 1, 1.0f / items.Count ) );
				button.MouseDown += OnButtonMouseDownSelected;
				downListItemButtons.Add( button );
				downListControl.Controls.Add( button );
			}
		}
	}
}
