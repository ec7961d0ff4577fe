/*
 * Converts a string into MathType by looking up a public method named by a string decoded at run
 * time and invoking it statically with the string. Other source types go to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Engine.MathEx
{
	/// <summary>
	/// Type converter that creates a math type from a string by reflection.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class GeneralTypeConverter<MathType> : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value )
		{
			if( value.GetType() == typeof( string ) )
			{
				try
				{
					Type type = typeof( MathType );
					MethodInfo method = type.GetMethod( StringTransforms.DecodeBase64Unicode( "UABhAHIAcwBlAA==" ) );
					// The null target requires the method found to be static; if no method
					// matches, method is null.
					return method.Invoke( null, new object[] { value } );
				}
				catch( Exception )
				{
					throw;
				}
			}
			else
				return base.ConvertFrom( context, culture, value );
		}

		public override bool GetPropertiesSupported( ITypeDescriptorContext context )
		{
			return false;
		}
	}
}
