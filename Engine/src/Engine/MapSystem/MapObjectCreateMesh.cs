/*
 * Describes one mesh to create for a map object: the mesh name, shadow casting, use of the owner's
 * scale, one material for the whole mesh, and per-sub-mesh material overrides. OnLoad and OnSave
 * move these settings to and from a TextBlock next to the shared fields of MapObjectCreateObject.
 * OnCreateObject either builds a free scene node that the map keeps for LifeTime, placed by the
 * base transform, or attaches a MapObjectAttachedMesh to the owner. In both cases it then applies
 * the shadow and material settings to the resulting mesh object.
 */
namespace Engine.MapSystem
{
    using System;

    using System.Collections.Generic;


    using Engine;

    using Engine.MathEx;

    using Engine.Utils;

    using Engine.Renderer;

    using Engine.EntitySystem;

    using System.ComponentModel;

    /// <summary>
	/// Defines the node of the map which create a mesh.
	/// </summary> 
	public sealed class MapObjectCreateMesh : MapObjectCreateObject
	{
		bool castShadows;
		string forceMaterial;
		/// <summary>
		/// Starts as an empty string, so ToString and the empty-name checks treat an unset mesh as
		/// uninitialized.
		/// </summary>
		string meshName = "";
		/// <summary>
		/// There is no setter, so editors change this list in place; OnLoad only appends, so
		/// loading into the same instance again adds to the entries already present.
		/// </summary>
		List<MapObjectTypeAttachedMesh.ForceSubMeshMaterial> forceSubMeshMaterials = new List<MapObjectTypeAttachedMesh.ForceSubMeshMaterial>();

		/// <summary>
		/// Kept apart from the base class's own private flag and copied into it by OnCreateObject
		/// just before the transform is computed.
		/// </summary>
		bool useOwnerScale = true;

		[Editor(typeof(EditorMeshUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Mesh")]
		[Description("The mesh name.")]
		public string MeshName
		{
			get { return meshName; }
			set { meshName = value; }
		}

		/// <summary>
		/// Gets or sets a value whether the object will cast shadows.
		/// </summary>
		[DefaultValue(false)]
		[Description("Whether or not this object will cast shadows.")]
		[Category("Mesh")]
		public bool CastShadows
		{
			get { return castShadows; }
			set { castShadows = value; }
		}

		/// <summary>
		/// Gets or sets a value whether indicates he will consider scale of the parent, at calculation of the scale.
		/// </summary> 
		[DefaultValue(true)]
		[Description("A value whether indicates he will consider scale of the parent, at calculation of the scale.")]
		[Category("Mesh")]
		public bool UseOwnerScale
		{
			get { return useOwnerScale; }
			set { useOwnerScale = value; }
		}

		/// <summary>
		/// Gets or sets the name of a material which force for replace all sub meshes in the object.
		/// </summary> 
		[Description("The name of a material which will are replaced all sub meshes in a model.")]
		[Editor(typeof(EditorMaterialUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Mesh")]
		public string ForceMaterial
		{
			get { return forceMaterial; }
			set { forceMaterial = value; }
		}

		[Editor(typeof(MapObjectTypeAttachedMesh.ForceSubMeshMaterialCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(CollectionTypeConverter))]
		[Category("Mesh")]
		[Description("The list of elements for replacement of materials in model.")]
		public List<MapObjectTypeAttachedMesh.ForceSubMeshMaterial> ForceSubMeshMaterials
		{
			get { return forceSubMeshMaterials; }
		}

		/// <summary>
		/// Load from the text block.
		/// </summary> 
		internal override bool OnLoad(TextBlock block)
		{
			// The shared fields are read first, and a base failure stops loading before any mesh
			// settings are touched.
			if (!base.OnLoad(block))
				return false;

			MeshName = block.GetAttribute(global::StringDecoder.DecodeBase64("bQBlAHMAaABOAGEAbQBlAA=="));
			// If the attribute is absent, the field keeps its default (false for shadows, true for
			// owner scale); if present, bool.Parse throws on any text other than true or false.
			if (block.IsAttributeExist(global::StringDecoder.DecodeBase64("YwBhAHMAdABTAGgAYQBkAG8AdwBzAA==")))
				castShadows = bool.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("YwBhAHMAdABTAGgAYQBkAG8AdwBzAA==")));
			if (block.IsAttributeExist(global::StringDecoder.DecodeBase64("dQBzAGUATwB3AG4AZQByAFMAYwBhAGwAZQA=")))
				useOwnerScale = bool.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("dQBzAGUATwB3AG4AZQByAFMAYwBhAGwAZQA=")));

			// Assigned whether or not the attribute exists, so the value is whatever GetAttribute
			// returns for a missing key.
			forceMaterial = block.GetAttribute(global::StringDecoder.DecodeBase64("ZgBvAHIAYwBlAE0AYQB0AGUAcgBpAGEAbAA="));

			foreach (var childBlock in block.Childs)
			{
				// Only child blocks with this name become sub-mesh overrides; any other child is
				// skipped.
				if (childBlock.Name != global::StringDecoder.DecodeBase64("IAA9ACAAIgAgAA=="))
					continue;

				var element = new MapObjectTypeAttachedMesh.ForceSubMeshMaterial();
				// int.Parse throws on non-numeric text; the index is not range-checked here, only
				// when the materials are applied.
				element.SubMeshIndex = int.Parse(childBlock.GetAttribute(global::StringDecoder.DecodeBase64("IAA9ACAAIgAgAA==")));
				element.MaterialName = childBlock.GetAttribute(global::StringDecoder.DecodeBase64("bQB4IgA9ACAAIgAgAA=="));
				forceSubMeshMaterials.Add(element);
			}

			return true;
		}

		/// <summary>
		/// Save to the text block.
		/// </summary> 
		internal override bool OnSave(TextBlock block)
		{
			// With no mesh name, saving logs a warning and returns false, which makes the
			// collection's Save stop at this element.
			if (string.IsNullOrEmpty(MeshName))
			{
				Log.Warning(global::StringDecoder.DecodeBase64("IAA9ACAAIgAgAA=="));
				return false;
			}

			block.SetAttribute(global::StringDecoder.DecodeBase64("bQBlAHMAaABOAGEAbQBlAA=="), MeshName);
			// Only non-default values are written (shadows when true, owner scale when false), so
			// a later load restores the rest from defaults.
			if (castShadows)
				block.SetAttribute(global::StringDecoder.DecodeBase64("YwBhAHMAdABTAGgAYQBkAG8AdwBzAA=="), castShadows.ToString());
			if (!useOwnerScale)
				block.SetAttribute(global::StringDecoder.DecodeBase64("dQBzAGUATwB3AG4AZQByAFMAYwBhAGwAZQA="), useOwnerScale.ToString());
			if (!string.IsNullOrEmpty(forceMaterial))
				block.SetAttribute(global::StringDecoder.DecodeBase64("ZgBvAHIAYwBlAE0AYQB0AGUAcgBpAGEAbAA="), forceMaterial);

			if (forceSubMeshMaterials.Count != 0)
			{
				foreach (var element in forceSubMeshMaterials)
				{
					var childBlock = block.AddChild(global::StringDecoder.DecodeBase64("IAA9ACAAIgAgAA=="));
					childBlock.SetAttribute(global::StringDecoder.DecodeBase64("IAA9ACAAIgAgAA=="), element.SubMeshIndex.ToString());
					childBlock.SetAttribute(global::StringDecoder.DecodeBase64("bQB4IgA9ACAAIgAgAA=="), element.MaterialName);
				}
			}

			// The base class's attributes go into the same block after the mesh ones; the result
			// of base.OnSave is returned.
			return base.OnSave(block);
		}

		/// <summary>
		/// Returns a string that represents the MapObjectCreateMesh.
		/// </summary> 
		public override string ToString()
		{
			return global::StringDecoder.DecodeBase64("TQBlAHMAaAA6ACAA") + (MeshName != "" ? MeshName : global::StringDecoder.DecodeBase64("KABuAG8AdAAgAGkAbgBpAHQAaQBhAGwAaQB6AGUAZAApAA=="));
		}

		/// <summary>
		/// The collection's Save uses this as the child block name, and its Load resolves that name
		/// through MapSystemWorld.GetMapObjectCreateObjectClass.
		/// </summary>
		internal override string TextBlockName
		{
			get { return global::StringDecoder.DecodeBase64("bQBlAHMAaAA="); }
		}

		/// <summary>
		/// Determines whether this instance can create objects.
		/// </summary> 
		internal override bool CanCreateObjects()
		{
			// The collection skips elements that return false here, so a mesh with no name never
			// reaches OnCreateObject through it.
			if (string.IsNullOrEmpty(MeshName))
				return false;

			return base.CanCreateObjects();
		}

		/// <summary>
		/// Creates the object for the owner.
		/// </summary> 
		internal override object OnCreateObject(MapObject owner)
		{
			SceneNode node;
			MeshObject meshObject;

			if (!AttachToOwner)
			{
				// A failed load logs a warning and returns null, and the collection still passes
				// that null to its CreateObject event.
				meshObject = SceneManager.Instance.CreateMeshObject(MeshName);
				if (meshObject == null)
				{
					Log.Warning(global::StringDecoder.DecodeBase64("TQBhAHAATwBiAGoAZQBjAHQAOgAgAEEAdAB0AGEAYwBoAGUAZAAgAG8AYgBqAGUAYwB0ADoAIABNAGUAcwBoAE8AYgBqAGUAYwB0ACAAbABvAGEAZAAgAGYAYQBpAGwAZQBkACAAIgB7ADAAfQAiACAAKAB7ADEAfQApAA=="), MeshName, owner.Name);
					return null;
				}

				var createdNode = new SceneNode();

				// Must come before CalculateMatrix, which reads the flag. Example: owner at
				// (10,0,0) with no rotation and scale (2,2,2), offset Position (1,0,0) and Scale
				// (3,3,3) give position (13,0,0) and scale (6,6,6), or (3,3,3) with owner scale
				// off; the owner's scale never moves the offset.
				base.UseOwnerScale(UseOwnerScale);
				base.CalculateMatrix(owner, out var position, out var rotation, out var scale);
				createdNode.Position = position;
				createdNode.Rotation = rotation;
				createdNode.Scale = scale;
				createdNode.Attach(meshObject);

				// Normals are renormalized when the final scale differs from (1,1,1) beyond a
				// tolerance of 0.01, so (1.005,1,1) still counts as unscaled.
				meshObject.NormalizeNormals = !scale.Equals(new Vec3(1, 1, 1), .01f);


				// The map is given both the mesh object and its node along with LifeTime; the same
				// node is also returned to the caller.
				Map.Instance.AddTimedMeshObject(meshObject, createdNode, LifeTime);
				node = createdNode;
			}
			else
			{
				// Guards direct calls that bypass CanCreateObjects.
				if (string.IsNullOrEmpty(MeshName))
					return null;

				// Only the raw offsets are copied; placing the mesh relative to the owner is left
				// to the attached mesh, so CalculateMatrix is not used in this branch.
				var attachedMesh = new MapObjectAttachedMesh();
				attachedMesh.PositionOffset = Position;
				attachedMesh.RotationOffset = Rotation;
				attachedMesh.ScaleOffset = Scale;
				attachedMesh.RemainingTime = LifeTime;
				attachedMesh.SetMeshObject(MeshName);
				attachedMesh.UseOwnerScale = UseOwnerScale;


				// This can be null if SetMeshObject could not load the mesh, which the check below
				// covers.
				meshObject = attachedMesh.MeshObject;
				owner.Attach(attachedMesh);
				node = attachedMesh.SceneNode;
			}

			if (meshObject != null)
			{
				meshObject.CastShadows = CastShadows;
				// The whole-mesh material is set first so the per-sub-mesh entries that follow can
				// override single sub-meshes.
				if (!string.IsNullOrEmpty(ForceMaterial))
					meshObject.SetMaterialName(ForceMaterial);
				foreach (var element in ForceSubMeshMaterials)
				{
					// Indices outside the sub-object list are skipped; for example, index 3 on a
					// mesh with three sub-objects is ignored.
					if (element.SubMeshIndex >= 0 && element.SubMeshIndex < meshObject.SubObjects.Count)
						meshObject.SubObjects[element.SubMeshIndex].MaterialName = element.MaterialName;
				}
			}

			// The scene node is returned, not the mesh object.
			return node;
		}

	}
}
