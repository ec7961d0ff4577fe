using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.Renderer
{
	/// <summary>
	/// Provides the type converter for the font type.
	/// </summary>
	[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
	public class FontConverter : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		/// <summary>
		/// Accepts "name size", for example "Arial 12"; empty text gives null.
		/// </summary>
		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( value.GetType() == typeof( string ) )
			{
				try
				{
					string s = (string)value;
					if( !string.IsNullOrEmpty( s ) )
					{
						// Splits on single spaces only, so double spaces or extra words fail the
						// two-item check.
						string[] items = s.Split( " ".ToCharArray() );
						if( items.Length != 2 )
							throw new FormatException( string.Format( "Invalid font format \"{0}\"", s ) );

						return FontManager.Instance.LoadFont( items[ 0 ], float.Parse( items[ 1 ], culture ) );
					}
					else
						return null;
				}
				catch( Exception )
				{
					// Any failure, including a bad size, is passed on to the caller.
					throw;
				}
			}

			return base.ConvertFrom( context, culture, value );
		}
	}
}
