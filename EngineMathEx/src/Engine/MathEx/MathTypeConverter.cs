/*
 * A property-grid TypeConverter shared by math structs: strings go to T's public static
 * Parse(string), found by reflection, and ParseFloats is the helper those Parse methods use to
 * split and read the numbers.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// Converts a string of space-separated numbers to a math type through its static Parse(string).
	/// </summary>
	public class MathTypeConverter<T> : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( !( value is string ) )
				return base.ConvertFrom( context, culture, value );
			try
			{
				return typeof( T ).GetMethod( "Parse", new Type[] { typeof( string ) } ).Invoke( null, new object[] { value } );
			}
			catch( System.Reflection.TargetInvocationException e )
			{
				// Unwraps the reflection wrapper so the caller sees the exception Parse threw,
				// such as FormatException.
				throw e.InnerException;
			}
		}

		internal static float[] ParseFloats( string text, int count )
		{
			// Only spaces separate numbers and runs of them collapse, so "1  2" gives two parts,
			// but a tab stays inside a part and makes float.Parse fail.
			string[] parts = text.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			if( parts.Length != count )
				throw new FormatException( string.Format( "The text \"{0}\" must hold {1} numbers.", text, count ) );
			float[] result = new float[ count ];
			for( int n = 0; n < count; n++ )
				result[ n ] = float.Parse( parts[ n ], CultureInfo.InvariantCulture );
			return result;
		}
	}
}
