/*
 * Gives a property grid a one-line text for collection properties, showing the item count.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Engine.Utils
{
	/// <summary>
	/// Shows a collection property as its item count.
	/// </summary>
	public class CollectionTypeConverter : TypeConverter
	{
		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			ICollection collection = value as ICollection;
			// Only string output for a non-null ICollection is handled here; any other value or
			// target type is passed to the base converter.
			if( destinationType == typeof( string ) && collection != null )
				return string.Format( "Count = {0}", collection.Count );
			return base.ConvertTo( context, culture, value, destinationType );
		}
	}
}
