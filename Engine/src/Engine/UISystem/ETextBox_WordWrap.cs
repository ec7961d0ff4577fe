using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

using Font = Engine.Renderer.Font;

namespace Engine.UISystem
{
	public partial class ETextBox
	{
		/// <summary>
		/// Breaks the text at spaces into lines that fit the control's width (a longer word stands
		/// alone) and draws them a font height plus VerticalTextIndention apart, the block placed
		/// by the alignments and TextOffset.
		/// </summary>
		void RenderWordWrapText( GuiRenderer renderer )
		{
			Font font2 = font != null ? font : renderer.DefaultFont;
			Rect rect = GetScreenRectangle();

			List<string> lines = new List<string>();
			foreach( string paragraph in Text.Split( '\n' ) )
			{
				string line = "";
				foreach( string word in paragraph.Split( ' ' ) )
				{
					string longer = line == "" ? word : line + " " + word;
					if( line != "" && font2.GetLength( longer ) > rect.Size.X )
					{
						lines.Add( line );
						line = word;
					}
					else
						line = longer;
				}
				lines.Add( line );
			}

			float step = font2.Height + verticalTextIndention;
			float height = lines.Count * step - verticalTextIndention;
			Vec2 position = LocalToScreen( GetLocalOffsetByValue( TextOffset ) );
			if( TextHorizontalAlign == HorizontalAlign.Center )
				position.X += rect.Size.X * .5f;
			else if( TextHorizontalAlign == HorizontalAlign.Right )
				position.X += rect.Size.X;
			if( TextVerticalAlign == VerticalAlign.Center )
				position.Y += ( rect.Size.Y - height ) * .5f;
			else if( TextVerticalAlign == VerticalAlign.Bottom )
				position.Y += rect.Size.Y - height;

			Rect clipRect = new Rect( 0, 0, 1, 1 );
			GetScreenRectangleRecursive( ref clipRect );
			ColorValue textColor2 = textColor * GetTotalColorMultiplier();
			textColor2.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			ColorValue shadowColor2 = shadowColor * GetTotalColorMultiplier();
			shadowColor2.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			Vec2 shadowShift = GetLocalOffsetByValue( ShadowOffset ) * GetScreenSize();

			foreach( string line in lines )
			{
				if( shadow )
					renderer.AddText( font, line, position + shadowShift, TextHorizontalAlign, VerticalAlign.Top, shadowColor2,
						clipRect );
				renderer.AddText( font, line, position, TextHorizontalAlign, VerticalAlign.Top, textColor2, clipRect );
				position.Y += step;
			}
		}
	}
}
