/*
 * An expandable property-grid converter that shows a MapObjectCreateObject as its ToString text.
 * Any other value or target type is handled by ExpandableObjectConverter.
 */
namespace Engine.MapSystem
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
	/// Defines the converter for <see cref="MapObjectCreateObject"/>.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MapObjectCreateObjectConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is MapObjectCreateObject)
				return value.ToString();
			return base.ConvertTo(context, culture, value, destType);
		}
	}
}
