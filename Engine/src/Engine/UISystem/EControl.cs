using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	/// <summary>
	/// The base of every control: a node of the control tree, placed in its parent by Position and
	/// Size. The local space of a control runs from (0,0) at its left top to (1,1) at its right
	/// bottom; a control without a parent is placed on the screen, whose size is (1,1).
	/// </summary>
	public class EControl
	{
		/// <summary>
		/// How a ScaleValue is measured; ScaleValueEditor lists the members in this order.
		/// </summary>
		public enum ScaleType
		{
			/// <summary>Fractions of the parent's size.</summary>
			Local,
			/// <summary>Pixels of the screen texture (<see cref="ControlsWorld.ScreenTextureBaseSize"/>).</summary>
			Texture,
		}

		/// <summary>
		/// A position or size in the parent: the text form is "type x y", for example "Texture 100 50".
		/// </summary>
		[TypeConverter( typeof( MathTypeConverter<ScaleValue> ) )]
		[Editor( typeof( Editors.ScaleValueUITypeEditor ), typeof( UITypeEditor ) )]
		public struct ScaleValue
		{
			ScaleType type;
			Vec2 value;

			public ScaleValue( ScaleType type, Vec2 value )
			{
				this.type = type;
				this.value = value;
			}

			public ScaleType Type
			{
				get { return type; }
				set { type = value; }
			}

			public Vec2 Value
			{
				get { return value; }
				set { this.value = value; }
			}

			public static ScaleValue Parse( string text )
			{
				string[] parts = text.Trim().Split( new char[] { ' ' }, 2 );
				return new ScaleValue( (ScaleType)Enum.Parse( typeof( ScaleType ), parts[ 0 ] ), Vec2.Parse( parts[ 1 ] ) );
			}

			public override string ToString()
			{
				return type.ToString() + " " + value.ToString();
			}
		}

		/// <summary>
		/// A named child slot of a control, shown by the editor.
		/// </summary>
		public class StandardChildSlotItem
		{
			string name;
			EControl control;

			public StandardChildSlotItem( string name, EControl control )
			{
				this.name = name;
				this.control = control;
			}

			public string Name
			{
				get { return name; }
			}

			public EControl Control
			{
				get { return control; }
			}
		}

		/// <summary>
		/// The children of a control, in drawing order.
		/// </summary>
		public class ControlCollection : IEnumerable<EControl>
		{
			EControl owner;
			List<EControl> list = new List<EControl>();

			internal ControlCollection( EControl owner )
			{
				this.owner = owner;
			}

			public int Count
			{
				get { return list.Count; }
			}

			public EControl this[ int index ]
			{
				get { return list[ index ]; }
			}

			public void Add( EControl control )
			{
				list.Add( control );
				control.parent = owner;
				control.OnAttach();
			}

			/// <summary>
			/// Does nothing for a control that is not a child, so that the slot setters that
			/// OnControlDetach calls can remove the same child again.
			/// </summary>
			public void Remove( EControl control )
			{
				if( !list.Remove( control ) )
					return;
				owner.OnControlDetach( control );
				control.OnDetach();
				control.parent = null;
			}

			public IEnumerator<EControl> GetEnumerator()
			{
				return list.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return list.GetEnumerator();
			}
		}

		EControl parent;
		ControlCollection controls;
		ScaleValue position;
		ScaleValue size = new ScaleValue( ScaleType.Local, new Vec2( 1, 1 ) );
		bool visible = true;
		bool enable = true;
		bool topMost;
		string text = "";
		object userData;
		string fileNameDeclared;
		ColorValue backColor = new ColorValue( 0, 0, 0, 0 );
		Texture backTexture;
		Rect backTextureCoord = new Rect( 0, 0, 1, 1 );
		bool backTextureTile;
		ColorValue colorMultiplier = new ColorValue( 1, 1, 1 );
		/// <summary>
		/// The mouse in local space, as of the last move.
		/// </summary>
		protected Vec2 mousePosition;

		public EControl()
		{
			controls = new ControlCollection( this );
		}

		[Browsable( false )]
		public ControlCollection Controls
		{
			get { return controls; }
		}

		[Browsable( false )]
		public EControl Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// The manager at the root of the tree, or null while the control is not attached to one.
		/// </summary>
		[Browsable( false )]
		public ControlManager GetControlManager
		{
			get
			{
				EControl control = this;
				while( control.parent != null )
					control = control.parent;
				return control as ControlManager;
			}
		}

		[Serialize]
		[Category( "Control" )]
		public ScaleValue Position
		{
			get { return position; }
			set { position = value; }
		}

		[Serialize]
		[Category( "Control" )]
		public ScaleValue Size
		{
			get { return size; }
			set
			{
				size = value;
				OnResize();
			}
		}

		[Serialize]
		[DefaultValue( true )]
		[Category( "Control" )]
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		[Serialize]
		[DefaultValue( true )]
		[Category( "Control" )]
		public virtual bool Enable
		{
			get { return enable; }
			set { enable = value; }
		}

		/// <summary>
		/// A top-most control and its children are drawn after all others, take the mouse first
		/// and are not clipped by their parents.
		/// </summary>
		[Serialize]
		[DefaultValue( false )]
		[Category( "Control" )]
		public bool TopMost
		{
			get { return topMost; }
			set { topMost = value; }
		}

		[Serialize]
		[DefaultValue( "" )]
		[Category( "Control" )]
		[Editor( typeof( TextEditing.TextUITypeEditor ), typeof( UITypeEditor ) )]
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		[Browsable( false )]
		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		/// <summary>
		/// The declaration file that the control was created from.
		/// </summary>
		[Browsable( false )]
		public string FileNameDeclared
		{
			get { return fileNameDeclared; }
			set { fileNameDeclared = value; }
		}

		/// <summary>
		/// The colour of the back quad, which multiplies the back texture; a transparent colour
		/// draws no quad.
		/// </summary>
		[Serialize]
		[DefaultValue( typeof( ColorValue ), "0 0 0 0" )]
		[Category( "Back" )]
		public ColorValue BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		[Serialize]
		[Category( "Back" )]
		public Texture BackTexture
		{
			get { return backTexture; }
			set { backTexture = value; }
		}

		[Browsable( false )]
		public Rect BackTextureCoord
		{
			get { return backTextureCoord; }
			set { backTextureCoord = value; }
		}

		/// <summary>
		/// Repeats the back texture at its pixel size instead of stretching it.
		/// </summary>
		[Serialize]
		[DefaultValue( false )]
		[Category( "Back" )]
		public bool BackTextureTile
		{
			get { return backTextureTile; }
			set { backTextureTile = value; }
		}

		/// <summary>
		/// Multiplies the colours of the control and its children.
		/// </summary>
		[Serialize]
		[DefaultValue( typeof( ColorValue ), "1 1 1" )]
		[Category( "Control" )]
		public ColorValue ColorMultiplier
		{
			get { return colorMultiplier; }
			set { colorMultiplier = value; }
		}

		[Browsable( false )]
		public Vec2 MousePosition
		{
			get { return mousePosition; }
		}

		/// <summary>
		/// While captured, the control gets the mouse buttons and moves of its manager.
		/// </summary>
		[Browsable( false )]
		public bool Capture
		{
			get
			{
				ControlManager manager = GetControlManager;
				return manager != null && manager.PrimaryChildControl == this;
			}
			set
			{
				ControlManager manager = GetControlManager;
				if( manager == null )
					return;
				if( value )
					manager.PrimaryChildControl = this;
				else if( manager.PrimaryChildControl == this )
					manager.PrimaryChildControl = null;
			}
		}

		Vec2 ToLocal( ScaleValue value, Vec2 screenSize )
		{
			if( value.Type == ScaleType.Texture )
				return value.Value / ( screenSize * ControlsWorld.Instance.ScreenTextureBaseSize );
			return value.Value;
		}

		/// <summary>
		/// A value measured in this control, as a local offset.
		/// </summary>
		public Vec2 GetLocalOffsetByValue( ScaleValue value )
		{
			return ToLocal( value, GetScreenSize() );
		}

		/// <summary>
		/// A local offset, measured as the type gives.
		/// </summary>
		public Vec2 GetOffsetByTypeFromLocal( ScaleType type, Vec2 local )
		{
			if( type == ScaleType.Texture )
				return local * GetScreenSize() * ControlsWorld.Instance.ScreenTextureBaseSize;
			return local;
		}

		public Vec2 GetScreenPosition()
		{
			if( parent == null )
				return ToLocal( position, new Vec2( 1, 1 ) );
			return parent.LocalToScreen( parent.GetLocalOffsetByValue( position ) );
		}

		public Vec2 GetScreenSize()
		{
			if( parent == null )
				return ToLocal( size, new Vec2( 1, 1 ) );
			return parent.GetScreenSize() * parent.GetLocalOffsetByValue( size );
		}

		public Rect GetScreenRectangle()
		{
			Vec2 screenPosition = GetScreenPosition();
			return new Rect( screenPosition, screenPosition + GetScreenSize() );
		}

		/// <summary>
		/// Narrows a screen rectangle to this control and its parents up to a top-most one.
		/// </summary>
		public void GetScreenRectangleRecursive( ref Rect rect )
		{
			Rect screen = GetScreenRectangle();
			rect.Left = Math.Max( rect.Left, screen.Left );
			rect.Top = Math.Max( rect.Top, screen.Top );
			rect.Right = Math.Max( rect.Left, Math.Min( rect.Right, screen.Right ) );
			rect.Bottom = Math.Max( rect.Top, Math.Min( rect.Bottom, screen.Bottom ) );
			if( parent != null && !topMost )
				parent.GetScreenRectangleRecursive( ref rect );
		}

		public Vec2 LocalToScreen( Vec2 local )
		{
			return GetScreenPosition() + local * GetScreenSize();
		}

		public Vec2 ScreenToLocal( Vec2 screen )
		{
			return ( screen - GetScreenPosition() ) / GetScreenSize();
		}

		public ColorValue GetTotalColorMultiplier()
		{
			ColorValue color = colorMultiplier;
			if( parent != null )
				color *= parent.GetTotalColorMultiplier();
			return color;
		}

		protected virtual void OnAttach()
		{
		}

		protected virtual void OnDetach()
		{
		}

		protected virtual void OnControlDetach( EControl control )
		{
		}

		/// <summary>
		/// Runs when the size changes, for the control and its children.
		/// </summary>
		protected virtual void OnResize()
		{
			for( int n = 0; n < controls.Count; n++ )
				controls[ n ].OnResize();
		}

		protected virtual void OnTick( float delta )
		{
			for( int n = 0; n < controls.Count; n++ )
				controls[ n ].OnTick( delta );
		}

		protected virtual Image OnGetEditorIcon()
		{
			return null;
		}

		protected virtual StandardChildSlotItem[] OnGetStandardChildSlots()
		{
			return new StandardChildSlotItem[ 0 ];
		}

		/// <summary>
		/// The visible, enabled child under the mouse: top-most children first, then the last
		/// drawn first. Its mouse position is brought up to date.
		/// </summary>
		EControl GetChildAtMouse()
		{
			Vec2 screen = LocalToScreen( mousePosition );
			for( int pass = 0; pass < 2; pass++ )
			{
				for( int n = controls.Count - 1; n >= 0; n-- )
				{
					EControl control = controls[ n ];
					if( !control.visible || !control.Enable || control.topMost != ( pass == 0 ) )
						continue;
					control.mousePosition = control.ScreenToLocal( screen );
					if( new Rect( 0, 0, 1, 1 ).IsContainsPoint( control.mousePosition ) )
						return control;
				}
			}
			return null;
		}

		protected internal virtual bool OnKeyDown( KeyEventArgs e )
		{
			return false;
		}

		protected internal virtual bool OnKeyPress( KeyPressEventArgs e )
		{
			return false;
		}

		protected internal virtual bool OnKeyUp( KeyEventArgs e )
		{
			return false;
		}

		/// <summary>
		/// Goes to the child under the mouse; the deepest control under the mouse takes the
		/// keyboard focus of its manager.
		/// </summary>
		protected internal virtual bool OnMouseDown( MouseButtons button )
		{
			EControl child = GetChildAtMouse();
			if( child != null )
				return child.OnMouseDown( button );
			ControlManager manager = GetControlManager;
			if( manager != null )
				manager.SecondaryChildControl = manager != this ? this : null;
			return false;
		}

		protected internal virtual bool OnMouseUp( MouseButtons button )
		{
			EControl child = GetChildAtMouse();
			return child != null && child.OnMouseUp( button );
		}

		protected internal virtual bool OnMouseDoubleClick( MouseButtons button )
		{
			EControl child = GetChildAtMouse();
			return child != null && child.OnMouseDoubleClick( button );
		}

		protected internal virtual bool OnMouseWheel( int delta )
		{
			EControl child = GetChildAtMouse();
			return child != null && child.OnMouseWheel( delta );
		}

		/// <summary>
		/// Takes the mouse in local space and hands it on to all children in theirs.
		/// </summary>
		protected internal virtual void OnMouseMove( Vec2 mouse )
		{
			mousePosition = mouse;
			Vec2 screen = LocalToScreen( mouse );
			for( int n = 0; n < controls.Count; n++ )
				controls[ n ].OnMouseMove( controls[ n ].ScreenToLocal( screen ) );
			OnMouseMove();
		}

		protected virtual bool OnMouseMove()
		{
			return false;
		}

		protected virtual void OnRender()
		{
		}

		internal void OnRenderWithChilds()
		{
			if( !visible )
				return;
			OnRender();
			for( int n = 0; n < controls.Count; n++ )
				controls[ n ].OnRenderWithChilds();
		}

		/// <summary>
		/// Draws the controls of one pass: the top-most ones, or all others.
		/// </summary>
		internal void OnRenderUIWithChilds( GuiRenderer renderer, bool topMostPass, bool parentTopMost )
		{
			if( !visible )
				return;
			bool topMost = parentTopMost || this.topMost;
			if( topMost == topMostPass )
				OnRenderUI( renderer );
			for( int n = 0; n < controls.Count; n++ )
				controls[ n ].OnRenderUIWithChilds( renderer, topMostPass, topMost );
		}

		/// <summary>
		/// Draws the back quad.
		/// </summary>
		protected virtual void OnRenderUI( GuiRenderer renderer )
		{
			if( backColor.Alpha <= 0 )
				return;

			Rect textureCoord = backTextureCoord;
			if( backTextureTile && backTexture != null )
				textureCoord = new Rect( Vec2.Zero, ControlsWorld.Instance.ScreenTextureBaseSize / backTexture.Size.ToVec2() * GetScreenSize() );

			ColorValue color = backColor * GetTotalColorMultiplier();
			color.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			GetScreenRectangleRecursive( ref clipRectangle );
			renderer.AddQuad( GetScreenRectangle(), textureCoord, backTexture, color, !backTextureTile, clipRectangle );
		}
	}
}
