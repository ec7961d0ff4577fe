/*
 * Drives GuiRenderer's queue of actions: splitting text into chunks, clipping quads and lines,
 * reusing unchanged items across frames, the screen transform data, and fonts that are cached,
 * measured and converted from text. The tests read the renderer's actions list and transform data
 * directly, through unsafe pointers where the items are native.
 */
using System;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class RendererAGuiTests
	{
		[Fact]
		public void TextIsQueuedInChunksAndUnchangedItemsAreReused()
		{
			using( new RendererRun() )
			using( GuiRenderer gui = new GuiRenderer( true ) )
			{
				// a cleared clip rectangle does not clip
				gui.AddText( new string( 'x', 120 ), new Vec2( 0, .2f ), HorizontalAlign.Left, VerticalAlign.Top,
					new ColorValue( 1, 1, 1 ), new Rect( 1, 1, 0, 0 ) );
				// The 120 characters are queued as three actions, and the last one holds the
				// remaining 20.
				Assert.Equal( 3, gui.actions.Count );
				Assert.Equal( new string( 'x', 20 ), gui.actions[ 2 ].text );
				// quads wholly outside the clip rectangle are dropped
				gui.AddQuad( new Rect( 2, 2, 3, 3 ), new ColorValue( 1, 1, 1 ) );
				Assert.Equal( 3, gui.actions.Count );

				RendererWorld.Instance._RenderOneFrame( 1 );
				// Rendering a frame sets lastFrameRendered.
				Assert.True( gui.lastFrameRendered );
				gui.AddText( "Hello", new Vec2( .5f, .5f ) );
				object first = gui.actions[ 0 ];
				RendererWorld.Instance._RenderOneFrame( 2 );
				gui.AddText( "Hello", new Vec2( .5f, .5f ) );
				gui.AddText( "Hello", new Vec2( .5f, .6f ) );
				// The same text at the same place in the next frame reuses the earlier action
				// object, while a new position gets a new one.
				Assert.Same( first, gui.actions[ 0 ] );
				Assert.NotSame( first, gui.actions[ 1 ] );
			}
		}

		[Fact]
		public unsafe void LinesAreClippedAndMappedToVertexSpace()
		{
			using( new RendererRun() )
			using( GuiRenderer gui = new GuiRenderer( false ) )
			{
				// The line is clipped at the rect's left edge 0. Vertex space maps 0..1 to -1..1
				// with Y flipped: x 0 becomes -1, x .5 becomes 0, and y .25 becomes .5.
				gui.AddLine( new Vec2( -1, .25f ), new Vec2( .5f, .25f ), new ColorValue( 1, 1, 1 ), new Rect( 0, 0, 1, 1 ) );
				BufferVertex* v = gui.actions[ 0 ].renderable->vertices;
				Assert.Equal( -1, v[ 0 ].pos.x, 4 );
				Assert.Equal( .5f, v[ 0 ].pos.y, 4 );
				Assert.Equal( 0, v[ 1 ].pos.x, 4 );
				gui.AddLine( new Vec2( 2, 2 ), new Vec2( 3, 3 ), new ColorValue( 1, 1, 1 ), new Rect( 0, 0, 1, 1 ) );
				// A line wholly outside the clip rect adds no action.
				Assert.Single( gui.actions );
			}
		}

		[Fact]
		public unsafe void ScreenTransformIsSetUnderTheNamesTheItemsRead()
		{
			using( new RendererRun() )
			using( GuiRenderer gui = new GuiRenderer( true ) )
			{
				// The orientation is the identity quaternion, w 1 and x 0.
				Assert.Equal( 1, gui.transformData->orientation.w );
				Assert.Equal( 0, gui.transformData->orientation.x );
				// the screen renderer's scale of 2 on the diagonal of the world matrix
				Assert.Equal( 2, gui.transformData->worldMatrix.m[ 0 ] );
				Assert.Equal( 2, gui.transformData->worldMatrix.m[ 10 ] );
				Assert.Equal( 1, gui.transformData->worldMatrix.m[ 15 ] );
			}
		}

		[Fact]
		public void FontsAreCachedByNameAndHeightAndMeasureText()
		{
			using( new RendererRun() )
			{
				Font font = FontManager.Instance.LoadFont( "Default", .025f );
				Assert.NotNull( font );
				// Fonts are cached by name and height: the same pair returns the same font, and
				// another height gives a new one.
				Assert.Same( font, FontManager.Instance.LoadFont( "Default", .025f ) );
				Assert.NotSame( font, FontManager.Instance.LoadFont( "Default", .05f ) );
				// An unknown family yields null rather than an exception.
				Assert.Null( FontManager.Instance.LoadFont( "NoSuchFontFamily", .025f ) );
				Assert.True( font.GetGlyphWidth( 'W' ) > font.GetGlyphWidth( 'i' ) );
				Assert.Equal( font.GetGlyphWidth( 'a' ) + font.GetGlyphWidth( 'b' ), font.GetLength( "ab" ), 5 );
				// A line break starts a new line, and "a\nab" measures as its longest line, "ab".
				Assert.Equal( font.GetLength( "ab" ), font.GetLength( "a\nab" ), 5 );
				// The converter reads "name height" with the culture's decimal separator, so
				// "0,025" works under de-DE, and it returns the cached font; without a height it
				// throws FormatException.
				Assert.Same( font, new FontConverter().ConvertFrom( null, null, "Default 0.025" ) );
				Assert.Same( font, new FontConverter().ConvertFrom( null, System.Globalization.CultureInfo.GetCultureInfo( "de-DE" ), "Default 0,025" ) );
				Assert.Throws<FormatException>( () => new FontConverter().ConvertFrom( null, null, "Default" ) );
			}
		}
	}
}
