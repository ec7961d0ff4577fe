/*
 * Builds and tears down one button per tab page, kept in pageButtons at the same index as the page
 * in pages. ClearPageButtons detaches every existing button. CreatePageButtons then clones the
 * PageButton template once for each non-null page and attaches the clone. After that it calls
 * UpdateButtonsPositions and UpdateButtons to lay out and refresh the new set.
 */
using System;
using System.Reflection;

namespace Engine.UISystem
{
    public partial class ETabControl
    {
        public delegate void SelectedIndexChangeDelegate( ETabControl sender );

        void ClearPageButtons()
        {
            for( int n = 0; n < pageButtons.Length; n++ )
            {
                EButton button = pageButtons[ n ];
                if( button == null )
                    continue;
                pageButtons[ n ] = null;
                // The handler is unhooked first, so a discarded button's Click can no longer reach
                // this tab control.
                button.Click -= BtPage_Pressed;
                Controls.Remove( button );
            }
        }

        /// <summary>
        /// Makes a button for each page: a copy of the PageButton template's serialized values,
        /// shown, enabled and captioned with the page's text.
        /// </summary>
        void CreatePageButtons()
        {
            ClearPageButtons();
            if( pageButton == null )
                return;

            for( int n = 0; n < pages.Length; n++ )
            {
                if( pages[ n ] == null )
                    continue;
                EButton button = (EButton)Activator.CreateInstance( pageButton.GetType() );
                foreach( PropertyInfo property in pageButton.GetType().GetProperties() )
                {
                    // Properties of a control type are skipped, so a clone is never handed the
                    // template's own control instances.
                    if( property.CanWrite && property.IsDefined( typeof( SerializeAttribute ), true ) &&
                        !typeof( EControl ).IsAssignableFrom( property.PropertyType ) )
                        property.SetValue( button, property.GetValue( pageButton, null ), null );
                }
                // These are set after the copy because the copy also took the template's Visible,
                // Enable and Text, and the template may be hidden or disabled.
                button.Visible = true;
                button.Enable = true;
                button.Text = pages[ n ].Text;
                button.Click += BtPage_Pressed;
                pageButtons[ n ] = button;
                Controls.Add( button );
            }

            UpdateButtonsPositions();
            UpdateButtons();
        }
    }
}
