/*
 * Caches fonts in a process-wide singleton keyed by name and height, so repeated requests share
 * one Font. Init must run before Instance is used. Shutdown disposes every cached font and clears
 * the singleton.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a manager for fonts.
	/// </summary>
	public class FontManager
	{
		internal static FontManager instance;
		internal readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		/// <summary>
		/// Gets the singleton instance of the font manager.
		/// </summary>
		public static FontManager Instance
		{
			get { return instance; }
		}

		public Font LoadFont( string name, float height )
		{
			Font font = null;
			// The key joins name and height, so "Title" at 12.5 gives "Title 12.5", and the same
			// name at another height is a separate entry.
			string key = name + " " + height;
			if( !fonts.TryGetValue( key, out font ) )
			{
				font = new Font( name, height );
				unsafe { if( font.pRealObjectPtr == null || ( *font.pRealObjectPtr ).IsNull ) { font = null; } }
				// A font whose native object is missing is not cached, so the call returns null
				// and a later call tries the load again.
				if( font != null )
					fonts.Add( key, font );
			}
			return font;
		}

		public void DisposeFonts()
		{
			foreach( Font font in fonts.Values )
				font.Dispose();
			fonts.Clear();
		}

		internal FontManager()
		{
		}

		internal static void Init()
		{
			Trace.Assert( instance == null );

			instance = new FontManager();
			instance.InitInternal();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		internal void InitInternal()
		{
		}

		internal void ShutdownInternal()
		{
			DisposeFonts();
		}
	}
}
