using System;
using System.ComponentModel;

namespace Engine.Renderer
{
	/// <summary>
	/// A font at one height (a fraction of the screen height); loaded through FontManager.
	/// </summary>
	[TypeConverter( typeof( FontConverter ) )]
	public class Font : IDisposable
	{
		internal unsafe Ogre.FontPtr* pRealObjectPtr;
		internal string name;
		internal float height;

		internal unsafe Font( string name, float height )
		{
			this.name = name;
			this.height = height;
			pRealObjectPtr = Ogre.NativeHeap.New<Ogre.FontPtr>();
			pRealObjectPtr->pointer = Ogre.Font.Load( name );
		}

		public string Name
		{
			get { return name; }
		}

		public float Height
		{
			get { return height; }
		}

		public unsafe bool IsInitialized
		{
			get { return pRealObjectPtr != null && !pRealObjectPtr->IsNull; }
		}

		/// <summary>Width of a glyph in screen units (the 4:3 screen is 1 wide and 1 high).</summary>
		public unsafe float GetGlyphWidth( char character )
		{
			return pRealObjectPtr->pointer->getGlyphAspectRatio( character ) * height * .75f;
		}

		/// <summary>Width of the longest line of the text.</summary>
		public float GetLength( string text )
		{
			float length = 0, line = 0;
			foreach( char c in text )
			{
				line = c == '\n' ? 0 : line + GetGlyphWidth( c );
				length = Math.Max( length, line );
			}
			return length;
		}

		public unsafe void Dispose()
		{
			if( pRealObjectPtr != null )
			{
				Ogre.NativeHeap.Delete( pRealObjectPtr->pointer );
				Ogre.NativeHeap.Delete( pRealObjectPtr );
				pRealObjectPtr = null;
			}
		}

		public override string ToString()
		{
			return name + " " + height;
		}
	}
}
