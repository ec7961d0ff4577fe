/*
 * A tab control that holds up to twenty page controls and a template page button. Its setters only
 * raise dirty flags, and OnTick does the real work on the next tick. That work refreshes the
 * enabled, active and visible states, calls CreatePageButtons after a layout change, selects page
 * 0 when nothing is selected, moves the buttons when the control moves on screen, and copies each
 * page's Text onto its button. Pressing a page button sets SelectedIndex, which runs UpdateButtons
 * at once and raises SelectedIndexChange.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.Renderer;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.UISystem
{
    /// <summary>
    /// Represents the Tab Control control.
    /// </summary>
    public partial class ETabControl : EControl
    {
        /// <summary>
        /// Fixed number of page slots; it sizes both the pages and pageButtons arrays and matches
        /// the Page0..Page19 properties.
        /// </summary>
        const int pagesCount = 20;
        EButton pageButton;
        /// <summary>
        /// Last screen position seen, so button positions are recomputed only on ticks where the
        /// control has moved.
        /// </summary>
        Vec2 lastScreenPosition;

        [LogicSystemBrowsable( true )]
        public event SelectedIndexChangeDelegate SelectedIndexChange;

        /// <summary>
        /// Gets or sets the page button. This property is used by the editor for serialization and intended to not be used directly.
        /// </summary>
        [Browsable(false)]
        [Serialize]
        public EButton PageButton
        {
            get { return pageButton; }
            set
            {
                // Existing page buttons are cleared first, since replacing the template
                // invalidates them.
                ClearPageButtons();

                if( this.pageButton != null )
                {
                    Controls.Remove( this.pageButton );
                }

                pageButton = value;
                if( pageButton != null )
                {
                    // Only adds a button that has no parent yet, so one already attached as a
                    // child is not added twice.
                    if( pageButton.Parent == null )
                        Controls.Add( pageButton );

                    // The template itself stays disabled and hidden.
                    pageButton.Enable = false;
                    pageButton.Visible = false;
                }

                // CreatePageButtons runs on the next tick, not here.
                positionsNeedUpdate = true;
            }
        }

        [Category( "Tab Control" )]
        [Serialize]
        public ScaleValue PageButtonsPosition
        {
            get { return pageButtonsPosition; }
            set
            {
                pageButtonsPosition = value;
                positionsNeedUpdate = true;
            }
        }
        ScaleValue pageButtonsPosition = new ScaleValue( ScaleType.Texture, Vec2.Zero );

        [Category( "Tab Control" )]
        [Serialize]
        public ScaleValue PageButtonsOffset
        {
            get { return pageButtonsOffset; }
            set
            {
                pageButtonsOffset = value;
                positionsNeedUpdate = true;
            }
        }
        ScaleValue pageButtonsOffset = new ScaleValue( ScaleType.Texture, new Vec2( 100, 0 ) );

        protected override void OnTick( float delta )
        {
            base.OnTick( delta );

            if( buttonsNeedUpdate )
            {
                UpdateButtons();
                // Each flag is cleared only after its work has run.
                buttonsNeedUpdate = false;
            }
            if( positionsNeedUpdate )
            {
                CreatePageButtons();
                positionsNeedUpdate = false;
            }

            // -1 means nothing is selected; the first tick then picks slot 0.
            if( SelectedIndex == -1 )
                SelectedIndex = 0;

            Vec2 screenPosition = GetScreenPosition();
            if( screenPosition != lastScreenPosition )
            {
                UpdateButtonsPositions();
                lastScreenPosition = screenPosition;
            }

            // Runs every tick, so edits to a page's Text reach its button without any
            // notification.
            for( int n = 0; n < pages.Length; n++ )
                if( pages[ n ] != null && pageButtons[ n ] != null )
                    pageButtons[ n ].Text = pages[ n ].Text;
        }

        void UpdateButtons()
        {
            for( int n = 0; n < pages.Length; n++ )
            {
                if( pages[ n ] != null )
                {
                    // The selected page's button is disabled but Active, so clicking the current
                    // tab does nothing, and every other page is hidden.
                    bool selected = ( n == SelectedIndex );

                    if( pageButtons[ n ] != null )
                    {
                        pageButtons[ n ].Enable = !selected;

                        pageButtons[ n ].Active = selected;
                    }

                    pages[ n ].Visible = selected;
                }
            }
        }

        void UpdateButtonsPositions()
        {
            if( PageButton != null )
            {
                // With the defaults, position (0,0) and offset (100,0), button n lands at 100*n
                // along x once converted to local units.
                Vec2 local = GetLocalOffsetByValue( PageButtonsPosition );
                Vec2 offset = GetLocalOffsetByValue( PageButtonsOffset );
                Vec2 tempPos = local;
                for( int n = 0; n < pages.Length; n++ )
                {
                    if( pageButtons[ n ] != null )
                    {
                        pageButtons[ n ].Position = new ScaleValue(
                            ScaleType.Local, tempPos );
                    }

                    // The position advances even for empty slots, so button 3 keeps slot 3's place
                    // when slots 1 and 2 are empty.
                    tempPos += offset;
                }
            }
        }

        protected virtual void OnSelectedIndexChange()
        {
            // Updates states immediately instead of waiting for the buttonsNeedUpdate flag.
            UpdateButtons();
            if( SelectedIndexChange != null )
                SelectedIndexChange( this );
        }

        void BtPage_Pressed( object sender )
        {
            // Finds the slot by comparing references; a sender not in the array changes nothing.
            for( int n = 0; n < pageButtons.Length; n++ )
                if( pageButtons[ n ] == sender )
                {
                    SelectedIndex = n;
                    break;
                }
        }

    }
}
