/*
 * Draws a single line of text inside a UI control, optionally with a drop shadow, and supplies a
 * drop-down font picker for editing the control's Font in a property grid. Each render pass first
 * runs the base rendering. If AutoSize is on, it then resizes the control to fit the text. It
 * draws nothing for null or empty text, calls RenderWordWrapText when WordWrap is set, and
 * otherwise draws one aligned line. The alignment, offset, color and shadow settings are stored in
 * fields exposed as serialized properties and are read on every render.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.Utils;

using Drawing = System.Drawing;
using Font = Engine.Renderer.Font;
#endregion

namespace Engine.UISystem
{
	/// <summary>
	/// Class that represents a text box.
	/// </summary>
	public partial class ETextBox : EControl
	{
		Font font;
		ScaleValue textOffset;
		bool shadow;
		ScaleValue shadowOffset;
		bool wordWrap;
		float verticalTextIndention;
		bool autoSize;
		/// <summary>
		/// The alignment initializers match the Center DefaultValue attributes on the properties
		/// below; text defaults to white and the shadow to black.
		/// </summary>
		HorizontalAlign textHorizontalAlign = HorizontalAlign.Center;
		VerticalAlign textVerticalAlign = VerticalAlign.Center;
		ColorValue textColor = new ColorValue( 1, 1, 1 );
		ColorValue shadowColor = new ColorValue( 0, 0, 0 );

		[DefaultValue( HorizontalAlign.Center )]
		[Category( "Text Box" )]
		[Serialize]
		public HorizontalAlign TextHorizontalAlign
		{
			get { return textHorizontalAlign; }
			set { textHorizontalAlign = value; }
		}

		[DefaultValue( VerticalAlign.Center )]
		[Category( "Text Box" )]
		[Serialize]
		public VerticalAlign TextVerticalAlign
		{
			get { return textVerticalAlign; }
			set { textVerticalAlign = value; }
		}

		[Category( "Text Box" )]
		[Editor( typeof( ETextBoxFontEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		[Serialize]
		public Font Font
		{
			get { return font; }
			set { font = value; }
		}

		[DefaultValue( typeof( ColorValue ), "255 255 255" )]
		[Category( "Text Box" )]
		[Serialize]
		public ColorValue TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}

		[Category( "Text Box" )]
		[Serialize]
		public ScaleValue TextOffset
		{
			get { return textOffset; }
			set { textOffset = value; }
		}

		[Category( "Text Shadow" )]
		[DefaultValue( false )]
		[Serialize]
		public bool Shadow
		{
			get { return shadow; }
			set { shadow = value; }
		}

		[Category( "Text Shadow" )]
		[Serialize]
		public ScaleValue ShadowOffset
		{
			get { return shadowOffset; }
			set { shadowOffset = value; }
		}

		[DefaultValue( typeof( ColorValue ), "0 0 0" )]
		[Category( "Text Shadow" )]
		[Serialize]
		public ColorValue ShadowColor
		{
			get { return shadowColor; }
			set { shadowColor = value; }
		}

		[DefaultValue( false )]
		[Category( "Word Wrap" )]
		[Serialize]
		[RefreshProperties( RefreshProperties.Repaint )]
		public bool WordWrap
		{
			get { return wordWrap; }
			set { wordWrap = value; }
		}

		[DefaultValue( 0.0f )]
		[Category( "Word Wrap" )]
		[Serialize]
		public float VerticalTextIndention
		{
			get { return verticalTextIndention; }
			set { verticalTextIndention = value; }
		}

		[Category( "Text Box" )]
		[DefaultValue( false )]
		[RefreshProperties( RefreshProperties.Repaint )]
		public bool AutoSize
		{
			get { return autoSize; }
			set { autoSize = value; }
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			//auto size
			if( autoSize )
				AutoSizeUpdate( renderer );

			// Auto-sizing runs before this check, so the control is resized even when Text is null
			// or empty.
			if( string.IsNullOrEmpty( Text ) )
				return;

			if( wordWrap )
				RenderWordWrapText( renderer );
			else
				RenderText( renderer );
		}

		/// <summary>
		/// Sets Size in local units to the text's measured length by one font line height, using
		/// the renderer's default font when none is assigned. It returns without resizing when word
		/// wrap is on, even though OnRenderUI only checks autoSize.
		/// </summary>
		void AutoSizeUpdate( GuiRenderer renderer )
		{
			if( !autoSize )
				return;
			if( wordWrap )
				return;

			Font usedFont = font;
			if( usedFont == null )
				usedFont = renderer.DefaultFont;

			float width = usedFont.GetLength( Text );
			float height = usedFont.Height;

			Size = new ScaleValue( ScaleType.Local, new Vec2( width, height ) );
		}

		void RenderText( GuiRenderer renderer )
		{
			// Starts from TextOffset converted to local coordinates, then adds an anchor fraction
			// on each axis: 0 for Left or Top, 0.5 for Center, 1 for Right or Bottom, treating the
			// control's local extent as 0 to 1. For example, a zero offset with Center and Center
			// gives (0.5, 0.5). The same alignments are also passed to AddText.
			Vec2 offset = GetLocalOffsetByValue( TextOffset );

			switch( TextHorizontalAlign )
			{
			case HorizontalAlign.Left:
				offset.X += 0;
				break;
			case HorizontalAlign.Center:
				offset.X += .5f;
				break;
			case HorizontalAlign.Right:
				offset.X += 1;
				break;
			}

			switch( TextVerticalAlign )
			{
			case VerticalAlign.Top:
				offset.Y += 0;
				break;
			case VerticalAlign.Center:
				offset.Y += .5f;
				break;
			case VerticalAlign.Bottom:
				offset.Y += 1;
				break;
			}

			// The unit rectangle is converted to screen coordinates by GetScreenRectangleRecursive
			// and used to clip both the shadow and the main text.
			Rect clipRect = new Rect( 0, 0, 1, 1 );
			GetScreenRectangleRecursive( ref clipRect );

			//shadow
			if( shadow )
			{
				// The shadow is added before the main text, at the text anchor shifted by
				// ShadowOffset converted to local units.
				ColorValue finalShadowColor = shadowColor;
				finalShadowColor *= GetTotalColorMultiplier();
				finalShadowColor.Clamp( new ColorValue( 0, 0, 0, 0 ),
					new ColorValue( 1, 1, 1, 1 ) );

				renderer.AddText( font, Text,
					LocalToScreen( offset + GetLocalOffsetByValue( ShadowOffset ) ),
					TextHorizontalAlign, TextVerticalAlign, finalShadowColor,
					clipRect );
			}

			//main text
			ColorValue finalTextColor = textColor;
			// The color is scaled by the combined color multiplier and clamped to 0..1 per
			// channel. For example, a white channel times 1.5 gives 1.5 and is clamped back to 1,
			// while times 0.5 it stays 0.5.
			finalTextColor *= GetTotalColorMultiplier();
			finalTextColor.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );

			renderer.AddText( font, Text, LocalToScreen( offset ),
				TextHorizontalAlign, TextVerticalAlign, finalTextColor, clipRect );
		}

		protected override Image OnGetEditorIcon()
		{
			// Supplies the bitmap the editor shows for this control type.
			return global::UISystem.Properties.Resources.GetBitmapNine();
		}
	}

	/// <summary>
	/// Drop-down font editor for the <see cref="ETextBox"/>.
	/// </summary>
	public class ETextBoxFontEditor : System.Drawing.Design.UITypeEditor
	{
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
			ITypeDescriptorContext context )
		{
			// Makes the property grid open the editor as a drop-down under the row instead of a
			// modal dialog.
			return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue( System.ComponentModel.ITypeDescriptorContext context,
			IServiceProvider provider, object value )
		{
			if ( provider != null )
			{
				// Only ETextBox owners get the picker; for any other owner the current value is
				// returned unchanged.
				object instance = context.Instance;
				if ( !( instance is ETextBox ) )
					return value;

				Engine.Renderer.Font font = (Engine.Renderer.Font)value;

				FontSelection.FontPickerControl control = new FontSelection.FontPickerControl( font );
				// The flag stays raised only while the drop-down is open. DropDownControl returns
				// once the drop-down closes, after which the flag is cleared and the picker's
				// selected font becomes the new property value.
				PropertyGridUtils.EditValueDropDownControlCreated = true;

				System.Windows.Forms.Design.IWindowsFormsEditorService service =
					(System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(
					typeof( System.Windows.Forms.Design.IWindowsFormsEditorService ) );

				service.DropDownControl( control );

				PropertyGridUtils.EditValueDropDownControlCreated = false;

				return control.SelectedFont();
			}

			// Without a service provider, the base editor's behavior applies.
			return base.EditValue( context, provider, value );
		}
	}
}
