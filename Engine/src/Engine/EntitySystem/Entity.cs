using System;
using System.Collections.Generic;
using System.Reflection;

namespace Engine.EntitySystem
{
	/// <summary>
	/// Marks a field that is loaded from the attribute of that name in an entity's text block.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class FieldSerializeAttribute : Attribute
	{
		string propertyName;

		public FieldSerializeAttribute( string propertyName )
		{
			this.propertyName = propertyName;
		}

		public string PropertyName
		{
			get { return propertyName; }
		}
	}

	/// <summary>
	/// Marks the field that receives the entity's type when the entity is created.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class TypeFieldAttribute : Attribute
	{
	}

	/// <summary>
	/// The type of an entity class. The type of class C is the class CType beside it, or the type of
	/// the nearest base class that has one.
	/// </summary>
	public class EntityType
	{
		internal string name;

		public string Name
		{
			get { return name; }
		}
	}

	/// <summary>
	/// Base of the objects of the world. An entity is created by <see cref="EntitySystemWorld.CreateEntity"/>,
	/// gets its fields, and its creation ends in <see cref="OnPostCreate"/>; <see cref="SetDeleted"/>
	/// destroys it through <see cref="OnDestroy"/>.
	/// </summary>
	public abstract class Entity
	{
		[FieldSerialize( "name" )]
		string name = "";

		internal EntityType type;
		bool destroyed;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public EntityType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Ends the creation; loaded is true when the entity was read from a file.
		/// </summary>
		public void PostCreate( bool loaded )
		{
			OnPostCreate( loaded );
		}

		protected virtual void OnPostCreate( bool loaded )
		{
		}

		/// <summary>
		/// Reads what the entity holds in its text block beyond its serialized fields.
		/// </summary>
		protected internal virtual bool OnLoad( TextBlock block )
		{
			return true;
		}

		/// <summary>
		/// Destroys the entity; a second call does nothing.
		/// </summary>
		public void SetDeleted()
		{
			if( destroyed )
				return;
			destroyed = true;
			OnDestroy();
		}

		protected virtual void OnDestroy()
		{
		}
	}

	public enum WorldSimulationType
	{
		Single,
		Editor,
	}

	/// <summary>
	/// The entity system: how the world is simulated, the entity types and entity creation.
	/// </summary>
	public class EntitySystemWorld
	{
		static readonly EntitySystemWorld instance = new EntitySystemWorld();

		WorldSimulationType worldSimulationType = WorldSimulationType.Single;
		Dictionary<Type, EntityType> types = new Dictionary<Type, EntityType>();

		public static EntitySystemWorld Instance
		{
			get { return instance; }
		}

		public WorldSimulationType WorldSimulationType
		{
			get { return worldSimulationType; }
			set { worldSimulationType = value; }
		}

		public EntityType GetEntityType( Type classType )
		{
			EntityType type;
			if( !types.TryGetValue( classType, out type ) )
			{
				Type typeClass = null;
				for( Type c = classType; c != null && typeClass == null; c = c.BaseType )
				{
					typeClass = c.Assembly.GetType( c.FullName + "Type" );
					if( typeClass != null && !typeof( EntityType ).IsAssignableFrom( typeClass ) )
						typeClass = null;
				}
				type = typeClass != null ? (EntityType)Activator.CreateInstance( typeClass ) : new EntityType();
				type.name = classType.Name;
				types.Add( classType, type );
			}
			return type;
		}

		/// <summary>
		/// Creates an entity of the class and gives it its type, also through its [TypeField] fields.
		/// </summary>
		public Entity CreateEntity( Type classType )
		{
			Entity entity = (Entity)Activator.CreateInstance( classType );
			entity.type = GetEntityType( classType );
			for( Type c = classType; c != typeof( Entity ); c = c.BaseType )
			{
				foreach( FieldInfo field in c.GetFields( BindingFlags.Instance | BindingFlags.Public |
					BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( field.IsDefined( typeof( TypeFieldAttribute ), false ) && field.FieldType.IsInstanceOfType( entity.type ) )
						field.SetValue( entity, entity.type );
				}
			}
			return entity;
		}
	}

	/// <summary>
	/// The simulated world: what the entities share.
	/// </summary>
	public class World
	{
		static readonly World instance = new World();

		Random random = new Random();

		public static World Instance
		{
			get { return instance; }
		}

		public Random Random
		{
			get { return random; }
		}
	}

	/// <summary>
	/// The logic system of a map. No logic runs in this build; the map only names the type.
	/// </summary>
	public class LogicSystemManager
	{
	}
}
