using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Engine
{
	/// <summary>
	/// The application config: the static fields and properties marked with
	/// <see cref="ConfigAttribute"/> in the loaded assemblies, kept in a text block file. A group
	/// path "A/B" is a nested child block, a name is an attribute, and a value is written by its
	/// type's converter with the invariant culture.
	/// </summary>
	public class Config
	{
		string fileName;
		TextBlock block;

		/// <summary>
		/// Reads the file (a missing file leaves the defaults) and sets the members it names.
		/// Returns false when the file cannot be read or parsed; Save then does nothing.
		/// </summary>
		public bool Init( string fileName )
		{
			TextBlock loaded = new TextBlock();
			if( File.Exists( fileName ) )
			{
				string error;
				loaded = TextBlockUtils.LoadFromRealFile( fileName, out error );
				if( loaded == null )
				{
					Log.Error( "Config: {0}", error );
					return false;
				}
			}
			this.fileName = fileName;
			block = loaded;

			foreach( MemberInfo member in GetMembers() )
			{
				ConfigAttribute attribute = (ConfigAttribute)member.GetCustomAttributes( typeof( ConfigAttribute ), false )[ 0 ];
				TextBlock group = GetGroup( attribute.GroupPath, false );
				if( group == null || !group.IsAttributeExist( attribute.Name ) )
					continue;
				FieldInfo field = member as FieldInfo;
				Type type = field != null ? field.FieldType : ( (PropertyInfo)member ).PropertyType;
				try
				{
					object value = TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( group.GetAttribute( attribute.Name ) );
					if( field != null )
						field.SetValue( null, value );
					else
						( (PropertyInfo)member ).SetValue( null, value, null );
				}
				catch( Exception e )
				{
					Log.Warning( "Config: Cannot read \"{0}/{1}\": {2}", attribute.GroupPath, attribute.Name, e.Message );
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the current values into the block read by Init and saves it; entries of
		/// assemblies that are not loaded are kept.
		/// </summary>
		public void Save()
		{
			if( fileName == null )
				return;

			foreach( MemberInfo member in GetMembers() )
			{
				ConfigAttribute attribute = (ConfigAttribute)member.GetCustomAttributes( typeof( ConfigAttribute ), false )[ 0 ];
				FieldInfo field = member as FieldInfo;
				object value = field != null ? field.GetValue( null ) : ( (PropertyInfo)member ).GetValue( null, null );
				Type type = field != null ? field.FieldType : ( (PropertyInfo)member ).PropertyType;
				GetGroup( attribute.GroupPath, true ).SetAttribute( attribute.Name,
					TypeDescriptor.GetConverter( type ).ConvertToInvariantString( value ) ?? "" );
			}

			try
			{
				string directory = Path.GetDirectoryName( fileName );
				if( directory != "" )
					Directory.CreateDirectory( directory );
				File.WriteAllText( fileName, block.DumpToString() );
			}
			catch( Exception e )
			{
				Log.Warning( "Config: Cannot write \"{0}\": {1}", fileName, e.Message );
			}
		}

		TextBlock GetGroup( string path, bool create )
		{
			TextBlock group = block;
			foreach( string name in ( path ?? "" ).Split( new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				TextBlock child = group.FindChild( name );
				if( child == null )
				{
					if( !create )
						return null;
					child = group.AddChild( name );
				}
				group = child;
			}
			return group;
		}

		// The static members marked with ConfigAttribute in this assembly and in the loaded
		// assemblies that reference it.
		static List<MemberInfo> GetMembers()
		{
			List<MemberInfo> members = new List<MemberInfo>();
			Assembly engine = typeof( Config ).Assembly;
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				if( assembly != engine && !Array.Exists( assembly.GetReferencedAssemblies(),
					delegate( AssemblyName name ) { return name.FullName == engine.FullName; } ) )
					continue;

				Type[] types = Engine.Utils.AssemblyUtils.GetLoadableTypes( assembly );
				foreach( Type type in types )
				{
					foreach( MemberInfo member in type.GetMembers( BindingFlags.Static | BindingFlags.Public |
						BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					{
						if( ( member is FieldInfo || member is PropertyInfo ) && member.IsDefined( typeof( ConfigAttribute ), false ) )
							members.Add( member );
					}
				}
			}
			return members;
		}
	}
}
