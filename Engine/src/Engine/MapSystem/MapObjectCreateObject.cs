namespace Engine.MapSystem
{
    using System;


    using System.Collections.Generic;

    using Engine;

    using Engine.MathEx;

    using Engine.Utils;

    using Engine.EntitySystem;

    using System.ComponentModel;

    using Engine.Renderer;

    using System.Reflection;




    /// <summary>
	/// Base class which developers can create objects on the map.
	/// </summary> 
	[TypeConverter(typeof(MapObjectCreateObjectConverter))]
	public abstract class MapObjectCreateObject
	{
		int group;

		string alias = "";

		Vec3 position = Vec3.Zero;

		Quat rotation = Quat.Identity;

		Vec3 scale = new Vec3(1, 1, 1);

		int count = 1;

		bool attachToOwner;

		float lifeTime;

		/// <summary>
		/// Gets the name of a text block corresponding to the type.
		/// </summary> 
		internal abstract string TextBlockName { get; }

		/// <summary>
		/// Gets or sets the alias of attached object.
		/// </summary>
		[Category("General")]
		[Description("The alias of attached object.")]
		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		/// <summary>
		/// Gets or sets the additional position of the attached object.
		/// </summary>
		[DefaultValue(typeof(Vec3), "0 0 0")]
		[Description("The additional offset.")]
		[Category("General")]
		public Vec3 Position
		{
			get { return position; }
			set { position = value; }
		}

		/// <summary>
		/// Gets or sets the additional rotation of the attached object.
		/// </summary>
		[DefaultValue(typeof(Quat), "0 0 0 1")]
		[Description("The additional offset.")]
		[Category("General")]
		public Quat Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		/// <summary>
		/// Gets or sets the additional scale of the attached object.
		/// </summary>
		[DefaultValue(typeof(Vec3), "1 1 1")]
		[Description("The additional offset.")]
		[Category("General")]
		public Vec3 Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		/// <summary>
		/// Gets or sets the number of created copies of the object.
		/// </summary> 
		[DefaultValue(1)]
		[Category("General")]
		[Description("The amount of created copies.")]
		public int Count
		{
			get { return count; }
			set { count = value; }
		}

		/// <summary>
		/// Gets or sets the number of group. At creation objects of only one group are created. The group gets out accidentally.
		/// </summary>
		[DefaultValue(0)]
		[Category("General")]
		[Description("The number of group. At creation objects of only one group are created. The group gets out accidentally.")]
		public int Group
		{
			get { return group; }
			set { group = value; }
		}

		/// <summary>
		/// Gets or sets a life time of object.
		/// </summary> 
		[Category("General")]
		[DefaultValue(0f)]
		[Description("A life time of object")]
		public float LifeTime
		{
			get { return lifeTime; }
			set { lifeTime = value; }
		}

		/// <summary>
		/// Gets or sets a value whether which indicates it is necessary to attach object to the owner or to create free.
		/// </summary>
		[Category("General")]
		[DefaultValue(false)]
		[Description("A value whether which indicates it is necessary to attach object to the owner or to create free.")]
		public bool AttachToOwner
		{
			get { return attachToOwner; }
			set { attachToOwner = value; }
		}

		/// <summary>
		/// Called at loading from the text block.
		/// </summary>
		internal virtual bool OnLoad(TextBlock block)
		{
			alias = block.GetAttribute(global::StringDecoder.DecodeBase64("YQBsAGkAYQBzAA=="));

			count = int.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("YwBvAHUAbgB0AA=="), global::StringDecoder.DecodeBase64("MQA=")));
			group = int.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("ZwByAG8AdQBwAA=="), global::StringDecoder.DecodeBase64("MAA=")));

			position = Vec3.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("cABvAHMAaQB0AGkAbwBuAA=="), global::StringDecoder.DecodeBase64("MAAgADAAIAAwAA==")));
			rotation = Quat.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("cgBvAHQAYQB0AGkAbwBuAA=="), global::StringDecoder.DecodeBase64("MAAgADAAIAAwACAAMQA=")));
			scale = Vec3.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("cwBjAGEAbABlAA=="), global::StringDecoder.DecodeBase64("MQAgADEAIAAxAA==")));

			if (block.IsAttributeExist(global::StringDecoder.DecodeBase64("YQB0AHQAYQBjAGgAVABvAE8AdwBuAGUAcgA=")))
				attachToOwner = bool.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("YQB0AHQAYQBjAGgAVABvAE8AdwBuAGUAcgA=")));
			if (block.IsAttributeExist(global::StringDecoder.DecodeBase64("bABpAGYAZQBUAGkAbQBlAA==")))
				lifeTime = float.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("bABpAGYAZQBUAGkAbQBlAA==")));

			return true;
		}

		/// <summary>
		/// Called at saving to the text block.
		/// </summary>
		internal virtual bool OnSave(TextBlock block)
		{
			if (!string.IsNullOrEmpty(alias))
				block.SetAttribute(global::StringDecoder.DecodeBase64("YQBsAGkAYQBzAA=="), alias);

			if (count != 1)
				block.SetAttribute(global::StringDecoder.DecodeBase64("YwBvAHUAbgB0AA=="), count.ToString());
			if (group != 0)
				block.SetAttribute(global::StringDecoder.DecodeBase64("ZwByAG8AdQBwAA=="), group.ToString());

			if (position != Vec3.Zero)
				block.SetAttribute(global::StringDecoder.DecodeBase64("cABvAHMAaQB0AGkAbwBuAA=="), position.ToString());
			if (rotation != Quat.Identity)
				block.SetAttribute(global::StringDecoder.DecodeBase64("cgBvAHQAYQB0AGkAbwBuAA=="), rotation.ToString());
			if (scale != new Vec3(1, 1, 1))
				block.SetAttribute(global::StringDecoder.DecodeBase64("cwBjAGEAbABlAA=="), scale.ToString());

			if (attachToOwner)
				block.SetAttribute(global::StringDecoder.DecodeBase64("YQB0AHQAYQBjAGgAVABvAE8AdwBuAGUAcgA="), attachToOwner.ToString());
			if (lifeTime != 0.0f)
				block.SetAttribute(global::StringDecoder.DecodeBase64("bABpAGYAZQBUAGkAbQBlAA=="), lifeTime.ToString());

			return true;
		}

		/// <summary>
		/// Determines whether this instance contains reference to the object.
		/// </summary> 
		internal virtual bool OnIsExistsReferenceToObject(object obj)
		{
			return false;
		}

		internal virtual void OnChangeReferencesToObject(object obj, object newValue)
		{
		}

		/// <summary>
		/// Determines whether this instance can create objects.
		/// </summary> 
		internal virtual bool CanCreateObjects()
		{
			return true;
		}

		/// <summary>
		/// Creates the object for the owner.
		/// </summary> 
		internal abstract object OnCreateObject(MapObject owner);

		bool useOwnerScale = true;

		/// <summary>
		/// Set a value whether indicates he will consider scale of the parent, at calculation of the scale.
		/// </summary> 
		internal void UseOwnerScale(bool value)
		{
			useOwnerScale = value;
		}

		/// <summary>
		/// Calculates the matrix.
		/// </summary> 
		internal void CalculateMatrix(MapObject owner, out Vec3 position2, out Quat rotation2, out Vec3 scale2)
		{
			position2 = owner.Position;
			rotation2 = owner.Rotation;
			scale2 = (useOwnerScale ? owner.Scale : new Vec3(1, 1, 1));

			//apply only aditional scale to position
			position2 = position2 + rotation2 * (Position * Scale);

			rotation2 = rotation2 * Rotation;
			scale2 = scale2 * Scale;
		}

		/// <summary>
		/// Calculates the matrix from the previous transform of the owner.
		/// </summary> 
		internal void CalculateOldMatrix(MapObject owner, out Vec3 position2, out Quat rotation2, out Vec3 scale2)
		{
			position2 = owner.OldPosition;
			rotation2 = owner.OldRotation;
			scale2 = (useOwnerScale ? owner.OldScale : new Vec3(1, 1, 1));

			//apply only aditional scale to position
			position2 = position2 + rotation2 * (Position * Scale);

			rotation2 = rotation2 * Rotation;
			scale2 = scale2 * Scale;
		}
	}

	/// <summary>
	/// Defines a collection of MapObjectCreateObject elements.
	/// </summary> 
	[TypeConverter(typeof(CollectionTypeConverter))]
	[Editor(typeof(MapObjectCreateObjectCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class MapObjectCreateObjectCollection : List<MapObjectCreateObject>
	{
		int group;

		bool containsMapObject;

		/// <summary>
		/// Defines events of creation of a map object.
		/// </summary>
		public delegate void CreateObjectDelegate(MapObject owner, MapObjectCreateObject createObject, object result);

		/// <summary>
		/// Defines events of creation of a map object.
		/// </summary>
		public delegate void IsAllowCreateObjectDelegate(MapObjectCreateObject createObject, ref bool allow);

		IsAllowCreateObjectDelegate _IsAllowCreateObject;

		/// <summary>
		/// Raises before an object is created, to decide whether it may be created.
		/// </summary> 
		public event IsAllowCreateObjectDelegate IsAllowCreateObject
		{
			add { _IsAllowCreateObject += value; }
			remove { _IsAllowCreateObject -= value; }
		}

		CreateObjectDelegate _CreateObject;

		/// <summary>
		/// Raises when a new map object is created.
		/// </summary> 
		public event CreateObjectDelegate CreateObject
		{
			add { _CreateObject += value; }
			remove { _CreateObject -= value; }
		}

		/// <summary>
		/// Determines whether the collection contains an element creating a map object.
		/// </summary> 
		internal bool ContainsMapObject()
		{
			return containsMapObject;
		}

		/// <summary>
		/// Load from the text block.
		/// </summary> 
		public bool Load(TextBlock block)
		{
			foreach (var childBlock in block.Childs)
			{
				var typeName = childBlock.Name;
				var item = MapSystemWorld.GetMapObjectCreateObjectClass(typeName);
				if (item == null)
				{
					Log.Error(global::StringDecoder.DecodeBase64("TQBhAHAATwBiAGoAZQBjAHQAQwByAGUAYQB0AGUATwBiAGoAZQBjAHQAQwBvAGwAbABlAGMAdABpAG8AbgAgADoAIABpAG4AdgBhAGwAaQBkACAAYwByAGUAYQB0AGUAIABvAGIAagBlAGMAdAAgAHQAeQBwAGUAIAAiAHsAMQB9ACIA"), block.Name, typeName);
					return false;
				}

				var ctor = item.typeClassType.GetConstructor(new Type[0]);
				var createObject = (MapObjectCreateObject)ctor.Invoke(null);
				if (!createObject.OnLoad(childBlock))
					return false;
				Add(createObject);

				if (createObject is MapObjectCreateMapObject)
					containsMapObject = true;
			}

			group = 0;
			foreach (var element in this)
			{
				if (element.Group > group)
					group = element.Group;
			}

			return true;
		}

		/// <summary>
		/// Save to the text block.
		/// </summary> 
		public bool Save(TextBlock block)
		{
			foreach (var element in this)
			{
				var childBlock = block.AddChild(element.TextBlockName);
				if (!element.OnSave(childBlock))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether this instance contains reference to the object.
		/// </summary> 
		public bool IsExistsReferenceToObject(object obj)
		{
			foreach (var createObject in this)
			{
				if (createObject.OnIsExistsReferenceToObject(obj))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Changes references to the object.
		/// </summary> 
		public void ChangeReferencesToObject(object obj, object newValue)
		{
			foreach (var createObject in this)
				createObject.OnChangeReferencesToObject(obj, newValue);
		}

		/// <summary>
		/// Creates objects for specified owner.
		/// </summary> 
		public void CreateObjects(MapObject owner)
		{
			if (Count == 0)
				return;

			int group;
			if (this.group != 0)
				group = World.Instance.Random.Next(this.group + 1);
			else
				group = 0;

			foreach (var createObject in this)
			{
				if (createObject.Group != group)
					continue;

				if (!createObject.CanCreateObjects())
					continue;

				if (_IsAllowCreateObject != null)
				{
					bool allow = true;
					_IsAllowCreateObject(createObject, ref allow);
					if (!allow)
						continue;
				}

				for (int n = 0; n < createObject.Count; n++)
				{
					var result = createObject.OnCreateObject(owner);
					if (_CreateObject != null)
						_CreateObject(owner, createObject, result);
				}
			}
		}
	}
}
