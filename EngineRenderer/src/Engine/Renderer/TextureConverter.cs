/*
 * Turns a string into a Texture by loading it through TextureManager.Instance; empty strings, a
 * load that throws, and a load that returns null all yield null, and non-string values go to the
 * base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Engine.Renderer;

namespace Engine.Renderer
{
	/// <summary>
	/// Converter for Texture.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class TextureConverter : TypeConverter
	{
		/// <summary>
		/// Set only while the warning is written, so a conversion re-entered during logging does
		/// not log again.
		/// </summary>
		static bool loggingLoadFailure;

		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( value.GetType() == typeof( string ) )
			{
				string s = (string)value;

				if( !string.IsNullOrEmpty( s ) )
				{
					Texture texture = null;
					// An exception from Load returns null with no warning; only a null result is
					// logged.
					try
					{
						texture = TextureManager.Instance.Load( s );
					}
					catch( Exception ) { return null; }

					if( texture == null )
					{
						if( !loggingLoadFailure )
						{
							loggingLoadFailure = true;
							Log.Warning( "TextureManager: Load failed \"{0}\".", s );
							loggingLoadFailure = false;
						}
						return null;
					}
					return texture;
				}
				else
					return null;
			}

			// The base TypeConverter usually throws NotSupportedException for types it cannot
			// convert.
			return base.ConvertFrom( context, culture, value );
		}
	}
}
