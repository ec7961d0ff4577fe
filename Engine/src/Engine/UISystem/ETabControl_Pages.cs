/*
 * Storage and selection for the tab control. Twenty fixed slots are exposed as Page0..Page19 for
 * serialization, and each one goes through SetPage. SetPage moves a page into or out of Controls
 * and marks the buttons and positions dirty for the next tick. SelectedIndex checks its range and
 * runs the change handling only when the value actually changes. OnGetStandardChildSlots lists the
 * template and every slot for the editor, and OnControlDetach empties any slot whose control
 * leaves Controls, which keeps pages and Controls in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.UISystem
{
    public partial class ETabControl
    {
        /// <summary>
        /// Indexed by slot; null means empty, and filled slots need not be contiguous.
        /// </summary>
        EControl[] pages = new EControl[ pagesCount ];
        [Browsable( false )]
        public EControl[] Pages
        {
            // Returns the array itself, so writing into it bypasses SetPage and leaves Controls
            // and the dirty flags unchanged.
            get { return pages; }
        }


        [Browsable( false )]
        [LogicSystemBrowsable( true )]
        public int PageCount
        {
            get
            {
                // Counts filled slots only; pages in slots 0 and 5 give 2, not 6.
                int c = 0;
                foreach( EControl o in pages )
                    if( o != null )
                        c++;
                return c;
            }
        }


        /// <summary>
        /// Parallel to pages by index; UpdateButtons, UpdateButtonsPositions and BtPage_Pressed all
        /// rely on button n belonging to page n.
        /// </summary>
        EButton[] pageButtons = new EButton[ pagesCount ];


        /// <summary>
        /// Dirty flags that OnTick consumes and then clears.
        /// </summary>
        bool buttonsNeedUpdate;
        bool positionsNeedUpdate;

        /// <summary>
        /// -1 means no selection until OnTick sets it to 0.
        /// </summary>
        int selectedIndex = -1;
        /// <summary>
        /// Gets or sets the selected page index.
        /// </summary>
        [Category( "Tab Control" )]
        [LogicSystemBrowsable( true )]
        [DefaultValue( -1 )]
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // With no pages at all, the given value is ignored and 0 is stored, and neither
                // OnSelectedIndexChange nor the event runs.
                if( PageCount == 0 )
                {
                    selectedIndex = 0;
                    return;
                }

                // Accepts -1 through 19, checked against the slot count rather than PageCount, so
                // the index of an empty slot passes.
                if( value < -1 || value >= pages.Length )
                    throw new Exception( StringHelpers.DecodeBase64Unicode( "RQBUAGEAYgBDAG8AbgB0AHIAbwBsADoAIABTAGUAbABlAGMAdABlAGQASQBuAGQAZQB4ADoAIABTAGUAdAAgAGkAbgB2AGEAbABpAGQAIAB2AGEAbAB1AGUA" ) );


                // Setting the current value again raises no event.
                if( selectedIndex != value )
                {
                    selectedIndex = value;

                    OnSelectedIndexChange();
                }
            }
        }

        /// <summary>
        /// An index outside 0..19 throws IndexOutOfRangeException from the array access; a null
        /// page just empties the slot.
        /// </summary>
        void SetPage( int index, EControl page )
        {
            //detach
            if( pages[ index ] != null )
                Controls.Remove( pages[ index ] );

            // The old page is detached before the new one is stored.
            pages[ index ] = page;

            //attach
            if( pages[ index ] != null )
            {
                // Skips Controls.Add when the page already has a parent, so it is not added twice.
                if( pages[ index ].Parent == null )
                    Controls.Add( pages[ index ] );
            }

            // Both the states and the positions are redone on the next tick.
            buttonsNeedUpdate = true;
            positionsNeedUpdate = true;
        }


        protected override Image OnGetEditorIcon()
        {
            return global::UISystem.Properties.Resources.GetBitmapEight();
        }

        #region Page0...Page19

        /// <summary>
        /// Each PageN reads slot N and writes through SetPage, so loading a saved control fills the
        /// slots with the same bookkeeping as code does.
        /// </summary>
        [Browsable( false )]
        [Serialize]
        public EControl Page0
        {
            get { return pages[ 0 ]; }
            set { SetPage( 0, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page1
        {
            get { return pages[ 1 ]; }
            set { SetPage( 1, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page2
        {
            get { return pages[ 2 ]; }
            set { SetPage( 2, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page3
        {
            get { return pages[ 3 ]; }
            set { SetPage( 3, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page4
        {
            get { return pages[ 4 ]; }
            set { SetPage( 4, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page5
        {
            get { return pages[ 5 ]; }
            set { SetPage( 5, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page6
        {
            get { return pages[ 6 ]; }
            set { SetPage( 6, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page7
        {
            get { return pages[ 7 ]; }
            set { SetPage( 7, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page8
        {
            get { return pages[ 8 ]; }
            set { SetPage( 8, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page9
        {
            get { return pages[ 9 ]; }
            set { SetPage( 9, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page10
        {
            get { return pages[ 10 ]; }
            set { SetPage( 10, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page11
        {
            get { return pages[ 11 ]; }
            set { SetPage( 11, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page12
        {
            get { return pages[ 12 ]; }
            set { SetPage( 12, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page13
        {
            get { return pages[ 13 ]; }
            set { SetPage( 13, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page14
        {
            get { return pages[ 14 ]; }
            set { SetPage( 14, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page15
        {
            get { return pages[ 15 ]; }
            set { SetPage( 15, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page16
        {
            get { return pages[ 16 ]; }
            set { SetPage( 16, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page17
        {
            get { return pages[ 17 ]; }
            set { SetPage( 17, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page18
        {
            get { return pages[ 18 ]; }
            set { SetPage( 18, value ); }
        }

        [Browsable( false )]
        [Serialize]
        public EControl Page19
        {
            get { return pages[ 19 ]; }
            set { SetPage( 19, value ); }
        }

        #endregion

        protected override StandardChildSlotItem[] OnGetStandardChildSlots()
        {
            // Entry 0 is the template button, so page n sits at items[n + 1]; empty slots are
            // still listed, with a null control.
            StandardChildSlotItem[] items = new StandardChildSlotItem[ pagesCount + 1 ];
            items[ 0 ] = new StandardChildSlotItem( StringHelpers.DecodeBase64Unicode( "UABhAGcAZQBCAHUAdAB0AG8AbgA=" ), PageButton );
            for( int n = 0; n < pagesCount; n++ )
                items[ n + 1 ] = new StandardChildSlotItem(
                    StringHelpers.DecodeBase64Unicode( "UABhAGcAZQA=" ) + n.ToString(), pages[ n ] );
            return items;
        }

        protected override void OnControlDetach( EControl control )
        {
            base.OnControlDetach( control );

            // When a child is removed, the matching slot is cleared through its setter, so the
            // arrays and dirty flags stay consistent; clearing PageButton also clears the page
            // buttons.
            if( control == PageButton ) PageButton = null;
            if( control == Page0 ) Page0 = null;
            if( control == Page1 ) Page1 = null;
            if( control == Page2 ) Page2 = null;
            if( control == Page3 ) Page3 = null;
            if( control == Page4 ) Page4 = null;
            if( control == Page5 ) Page5 = null;
            if( control == Page6 ) Page6 = null;
            if( control == Page7 ) Page7 = null;
            if( control == Page8 ) Page8 = null;
            if( control == Page9 ) Page9 = null;
            if( control == Page10 ) Page10 = null;
            if( control == Page11 ) Page11 = null;
            if( control == Page12 ) Page12 = null;
            if( control == Page13 ) Page13 = null;
            if( control == Page14 ) Page14 = null;
            if( control == Page15 ) Page15 = null;
            if( control == Page16 ) Page16 = null;
            if( control == Page17 ) Page17 = null;
            if( control == Page18 ) Page18 = null;
            if( control == Page19 ) Page19 = null;
        }
    }
}
