// Stands in for the native renderer (Ogre): fonts. A font definition is a font of the system
// (through System.Drawing); "Default" is the system's sans-serif family. Glyph widths are measured.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ogre
{
	internal unsafe partial struct Font
	{
		public sbyte* name;

		internal class Glyphs
		{
			public System.Drawing.Font font;
			public readonly Dictionary<char, float> aspects = new Dictionary<char, float>();
		}

		/// <summary>The font of that name, or null when the system has no such family.</summary>
		public static Font* Load( string name )
		{
			FontFamily family = name == "Default" ? FontFamily.GenericSansSerif :
				Array.Find( FontFamily.Families, f => string.Equals( f.Name, name, StringComparison.OrdinalIgnoreCase ) );
			if( family == null )
				return null;
			System.Drawing.Font systemFont = new System.Drawing.Font( family, 64, GraphicsUnit.Pixel );
			Font* f = NativeHeap.New<Font>();
			f->name = NativeHeap.CString( name );
			NativeHeap.GetState<Glyphs>( f ).font = systemFont;
			return f;
		}

		/// <summary>Advance width of the glyph divided by the font height.</summary>
		public float getGlyphAspectRatio( char c )
		{
			fixed( Font* f = &this )
			{
				Glyphs glyphs = NativeHeap.GetState<Glyphs>( f );
				float aspect;
				if( !glyphs.aspects.TryGetValue( c, out aspect ) )
				{
					using( Bitmap bitmap = new Bitmap( 1, 1 ) )
					using( Graphics graphics = Graphics.FromImage( bitmap ) )
						aspect = graphics.MeasureString( c.ToString(), glyphs.font, PointF.Empty, StringFormat.GenericTypographic ).Width /
							glyphs.font.Size;
					glyphs.aspects[ c ] = aspect;
				}
				return aspect;
			}
		}
	}

	internal unsafe partial struct FontPtr
	{
		public Font* pointer;

		public bool IsNull
		{
			get { return pointer == null; }
		}
	}
}
