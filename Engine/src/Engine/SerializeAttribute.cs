using System;

namespace Engine
{
	/// <summary>
	/// Marks a property that a declaration file sets: an attribute of that name through the
	/// property type's TypeConverter, or a child block that names the property.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public class SerializeAttribute : Attribute
	{
	}
}
