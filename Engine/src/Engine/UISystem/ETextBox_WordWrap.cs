/*
 * Lays out a text box's text as word-wrapped lines and draws each line, with an optional shadow.
 * The lines are measured against the control's width. The block's total height then places the
 * first line according to the vertical alignment, and each following line is moved down by a fixed
 * step.
 */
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
			Font usedFont = font != null ? font : renderer.DefaultFont;
			Rect rect = GetScreenRectangle();

			List<string> lines = new List<string>();
			foreach( string paragraph in Text.Split( '\n' ) )
			{
				string line = "";
				foreach( string word in paragraph.Split( ' ' ) )
				{
					string longer = line == "" ? word : line + " " + word;
					// The check on an empty line lets a word wider than the box start a line of
					// its own instead of producing an empty line before it.
					if( line != "" && usedFont.GetLength( longer ) > rect.Size.X )
					{
						lines.Add( line );
						line = word;
					}
					else
						line = longer;
				}
				// Each paragraph adds its last line even when empty, so a blank line in the text
				// still takes up a step.
				lines.Add( line );
			}

			float step = usedFont.Height + verticalTextIndention;
			// No gap follows the last line. With 3 lines, a font height of .02 and an indention of
			// .01, the step is .03 and the height is .08.
			float height = lines.Count * step - verticalTextIndention;
			Vec2 position = LocalToScreen( GetLocalOffsetByValue( TextOffset ) );
			// Each line is drawn with this same horizontal align, so the anchor moves to the
			// centre or the right edge of the box.
			if( TextHorizontalAlign == HorizontalAlign.Center )
				position.X += rect.Size.X * .5f;
			else if( TextHorizontalAlign == HorizontalAlign.Right )
				position.X += rect.Size.X;
			// Lines are always drawn top-aligned, so vertical alignment is done here by shifting
			// the whole block by the measured height.
			if( TextVerticalAlign == VerticalAlign.Center )
				position.Y += ( rect.Size.Y - height ) * .5f;
			else if( TextVerticalAlign == VerticalAlign.Bottom )
				position.Y += rect.Size.Y - height;

			Rect clipRect = new Rect( 0, 0, 1, 1 );
			GetScreenRectangleRecursive( ref clipRect );
			ColorValue finalTextColor = textColor * GetTotalColorMultiplier();
			finalTextColor.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			ColorValue finalShadowColor = shadowColor * GetTotalColorMultiplier();
			finalShadowColor.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );
			// The shadow offset is measured in this control, then scaled to screen units.
			Vec2 shadowShift = GetLocalOffsetByValue( ShadowOffset ) * GetScreenSize();

			foreach( string line in lines )
			{
				if( shadow )
					renderer.AddText( font, line, position + shadowShift, TextHorizontalAlign, VerticalAlign.Top, finalShadowColor,
						clipRect );
				renderer.AddText( font, line, position, TextHorizontalAlign, VerticalAlign.Top, finalTextColor, clipRect );
				position.Y += step;
			}
		}
	}
}
