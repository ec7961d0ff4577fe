using System.ComponentModel;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	/// <summary>
	/// A push button that shows its text. A left press raises MouseDown; the release inside it
	/// raises Click.
	/// </summary>
	public class EButton : EControl
	{
		bool active;
		bool pushed;

		public delegate void ClickDelegate( EButton sender );
		[LogicSystemBrowsable( true )]
		public event ClickDelegate Click;

		public delegate void MouseDownDelegate( EButton sender );
		[LogicSystemBrowsable( true )]
		public event MouseDownDelegate MouseDown;

		/// <summary>
		/// Marks the chosen button of a group, such as the page button of the selected page; it
		/// is drawn framed, as a pushed button is.
		/// </summary>
		[Serialize]
		[DefaultValue( false )]
		[Category( "Button" )]
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		protected internal override bool OnMouseDown( MouseButtons button )
		{
			if( base.OnMouseDown( button ) )
				return true;
			if( button != MouseButtons.Left )
				return false;
			pushed = true;
			// The release arrives here even when the mouse has left the button.
			Capture = true;
			if( MouseDown != null )
				MouseDown( this );
			return true;
		}

		protected internal override bool OnMouseUp( MouseButtons button )
		{
			if( button != MouseButtons.Left || !pushed )
				return base.OnMouseUp( button );
			pushed = false;
			Capture = false;
			if( new Rect( 0, 0, 1, 1 ).IsContainsPoint( MousePosition ) && Click != null )
				Click( this );
			return true;
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			GetScreenRectangleRecursive( ref clipRectangle );
			ColorValue color = ( Enable ? new ColorValue( 1, 1, 1 ) : new ColorValue( .5f, .5f, .5f ) ) * GetTotalColorMultiplier();
			color.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			if( active || pushed )
				renderer.AddRectangle( GetScreenRectangle(), color, clipRectangle );
			renderer.AddText( Text, LocalToScreen( new Vec2( .5f, .5f ) ), HorizontalAlign.Center, VerticalAlign.Center,
				color, clipRectangle );
		}
	}
}
