using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Engine.UISystem
{
	public partial class ControlDeclarationManager
	{
		/// <summary>
		/// Builds the control whose class the block names. Each attribute sets the [Serialize]
		/// property of its name through the property type's TypeConverter; a list property, such
		/// as a combo box's items, takes one item per line. Each child block is a control: a
		/// child, or, when the block's data names a [Serialize] property, that property's value.
		/// Errors are logged; a block of an unknown class gives null and is left out.
		/// </summary>
		EControl CreateControlFromDeclaration( TextBlock declaration, string fileName, string overridenFileName )
		{
			Type type;
			if( !ControlsWorld.Instance.BaseControlTypes.TryGetValue( declaration.Name, out type ) )
			{
				Log.Error( "ControlDeclarationManager: Unknown control class \"{0}\" in \"{1}\".", declaration.Name, fileName );
				return null;
			}
			EControl control = (EControl)Activator.CreateInstance( type );

			foreach( PropertyInfo property in type.GetProperties() )
			{
				if( !property.IsDefined( typeof( SerializeAttribute ), true ) || !declaration.IsAttributeExist( property.Name ) )
					continue;
				string value = declaration.GetAttribute( property.Name );
				try
				{
					IList<object> list = property.GetValue( control, null ) as IList<object>;
					if( list != null && !property.CanWrite )
					{
						foreach( string item in value.Split( '\n' ) )
							list.Add( item );
					}
					else
					{
						property.SetValue( control, TypeDescriptor.GetConverter( property.PropertyType ).ConvertFrom( null,
							CultureInfo.InvariantCulture, value ), null );
					}
				}
				catch( Exception e )
				{
					if( e is TargetInvocationException )
						e = e.InnerException;
					Log.Error( "ControlDeclarationManager: Invalid value \"{0}\" of \"{1}\" in \"{2}\": {3}", value, property.Name,
						fileName, e.Message );
				}
			}

			foreach( TextBlock block in declaration.Childs )
			{
				EControl child = CreateControlFromDeclaration( block, fileName, overridenFileName );
				if( child == null )
					continue;
				if( block.Data == "" )
				{
					control.Controls.Add( child );
					continue;
				}
				PropertyInfo property = type.GetProperty( block.Data );
				if( property == null || !property.IsDefined( typeof( SerializeAttribute ), true ) ||
					!property.PropertyType.IsInstanceOfType( child ) )
				{
					Log.Error( "ControlDeclarationManager: \"{0}\" has no control property \"{1}\" in \"{2}\".", declaration.Name,
						block.Data, fileName );
					continue;
				}
				property.SetValue( control, child, null );
			}

			return control;
		}
	}
}
