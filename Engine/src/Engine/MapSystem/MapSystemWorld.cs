using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.MapSystem
{
	/// <summary>
	/// Loads and destroys the map, creates map objects by class name, and knows the classes of the
	/// create-object lists by their text block names.
	/// </summary>
	public static class MapSystemWorld
	{
		internal class MapObjectCreateObjectClass
		{
			internal string name;
			internal Type typeClassType;
		}

		static List<MapObjectCreateObjectClass> mapObjectCreateObjectClasses;

		internal static IEnumerable<MapObjectCreateObjectClass> _MapObjectCreateObjectClasses
		{
			get
			{
				if( mapObjectCreateObjectClasses == null )
				{
					mapObjectCreateObjectClasses = new List<MapObjectCreateObjectClass>();
					foreach( Type type in typeof( MapObjectCreateObject ).Assembly.GetTypes() )
					{
						if( type.IsAbstract || !type.IsSubclassOf( typeof( MapObjectCreateObject ) ) )
							continue;
						MapObjectCreateObjectClass item = new MapObjectCreateObjectClass();
						item.name = ( (MapObjectCreateObject)Activator.CreateInstance( type ) ).TextBlockName;
						item.typeClassType = type;
						mapObjectCreateObjectClasses.Add( item );
					}
				}
				return mapObjectCreateObjectClasses;
			}
		}

		/// <summary>
		/// The create-object class whose text block has the name, or null.
		/// </summary>
		internal static MapObjectCreateObjectClass GetMapObjectCreateObjectClass( string typeName )
		{
			foreach( MapObjectCreateObjectClass item in _MapObjectCreateObjectClasses )
			{
				if( item.name == typeName )
					return item;
			}
			return null;
		}

		static Type FindMapObjectClass( string className )
		{
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				foreach( Type type in assembly.GetTypes() )
				{
					if( type.Name == className && !type.IsAbstract && type.IsSubclassOf( typeof( MapObject ) ) )
						return type;
				}
			}
			return null;
		}

		/// <summary>
		/// A map object of the class, not yet post-created; null with a warning for an unknown class.
		/// </summary>
		internal static MapObject CreateMapObject( string className )
		{
			Type type = FindMapObjectClass( className );
			if( type == null )
			{
				Log.Warning( "MapSystemWorld: Unknown map object class \"{0}\".", className );
				return null;
			}
			return (MapObject)EntitySystemWorld.Instance.CreateEntity( type );
		}

		/// <summary>
		/// Sets the [FieldSerialize] fields from the block's attributes and lets the entity read
		/// the rest; returns the error, or null.
		/// </summary>
		static string LoadEntity( Entity entity, TextBlock block )
		{
			for( Type c = entity.GetType(); c != typeof( object ); c = c.BaseType )
			{
				foreach( FieldInfo field in c.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
					BindingFlags.DeclaredOnly ) )
				{
					FieldSerializeAttribute attribute = (FieldSerializeAttribute)Attribute.GetCustomAttribute( field,
						typeof( FieldSerializeAttribute ) );
					if( attribute == null || !block.IsAttributeExist( attribute.PropertyName ) )
						continue;
					string text = block.GetAttribute( attribute.PropertyName );
					try
					{
						field.SetValue( entity, TypeDescriptor.GetConverter( field.FieldType ).ConvertFromInvariantString( text ) );
					}
					catch( Exception e )
					{
						return string.Format( "{0}: {1} = \"{2}\": {3}", c.Name, attribute.PropertyName, text, e.Message );
					}
				}
			}
			if( !entity.OnLoad( block ) )
				return string.Format( "{0} \"{1}\" cannot be loaded", entity.GetType().Name, entity.Name );
			return null;
		}

		/// <summary>
		/// Loads the map file (a text block): its attributes set the map's fields, each child block
		/// creates a map object of the class it names. The octree is built over the objects before
		/// they are post-created. A missing or malformed file is logged and gives false.
		/// </summary>
		public static bool MapLoad( string virtualFileName )
		{
			MapDestroy();

			if( !VirtualFile.Exists( virtualFileName ) )
			{
				Log.Error( "MapSystemWorld: The map \"{0}\" does not exist.", virtualFileName );
				return false;
			}
			TextBlock block = TextBlockUtils.LoadFromVirtualFile( virtualFileName );
			if( block == null )
				return false;

			Map map = (Map)EntitySystemWorld.Instance.CreateEntity( typeof( Map ) );
			map.SetVirtualFileName( virtualFileName );
			string error = LoadEntity( map, block );

			List<MapObject> objects = new List<MapObject>();
			Bounds bounds = Bounds.Cleared;
			foreach( TextBlock child in block.Childs )
			{
				if( error != null )
					break;
				Type type = FindMapObjectClass( child.Name );
				if( type == null )
				{
					error = string.Format( "unknown map object class \"{0}\"", child.Name );
					break;
				}
				MapObject obj = (MapObject)EntitySystemWorld.Instance.CreateEntity( type );
				error = LoadEntity( obj, child );
				objects.Add( obj );
				Bounds objectBounds = obj.GetBox().ToBounds();
				bounds.Add( objectBounds.Minimum );
				bounds.Add( objectBounds.Maximum );
			}
			if( error != null )
			{
				Log.Error( "MapSystemWorld: The map \"{0}\" cannot be loaded: {1}.", virtualFileName, error );
				map.SetDeleted();
				return false;
			}

			map.InitializeSceneGraph( bounds );
			foreach( MapObject obj in objects )
				obj.PostCreate( true );
			map.PostCreate( true );
			return true;
		}

		/// <summary>
		/// Destroys the map and its objects, if a map is loaded.
		/// </summary>
		public static void MapDestroy()
		{
			if( Map.Instance != null )
				Map.Instance.SetDeleted();
		}
	}
}
