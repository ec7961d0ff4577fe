/*
 * Gives a map object a mesh and a list of objects to create once it has been made. The mesh is
 * either attached to the object or split into static mesh objects owned by the map. Those static
 * mesh objects are kept so OnDestroy can return each one to the map before the base teardown runs.
 * MapObjectCreateMapObject is one entry in that list: it builds a map object from a class name,
 * places it relative to the owner and post-creates it.
 */
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.MapSystem
{
	/// <summary>
	/// A map object that shows a mesh, attached to it or, with staticGeometry, cut along the
	/// octree's cells into the map's static geometry; it creates the objects of its create-object
	/// list (the child block "createObjects").
	/// </summary>
	public class MapGeneralObject : MapObject
	{
		[FieldSerialize( "meshName" )]
		string meshName = "";
		[FieldSerialize( "staticGeometry" )]
		bool staticGeometry;

		MapObjectCreateObjectCollection createObjects = new MapObjectCreateObjectCollection();
		List<StaticMeshObject> staticMeshObjects = new List<StaticMeshObject>();

		public MapObjectCreateObjectCollection CreateObjects
		{
			get { return createObjects; }
		}

		/// <summary>
		/// Only the createObjects child is read here; a missing block counts as success, otherwise
		/// the collection's Load result decides.
		/// </summary>
		protected internal override bool OnLoad( TextBlock block )
		{
			TextBlock createObjectsBlock = block.FindChild( "createObjects" );
			return createObjectsBlock == null || createObjects.Load( createObjectsBlock );
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			// An empty mesh name means no mesh at all, but the create-object list below still
			// runs.
			if( meshName != "" )
			{
				if( staticGeometry )
					CreateStaticGeometry();
				else
				{
					MapObjectAttachedMesh attachedMesh = new MapObjectAttachedMesh();
					attachedMesh.SetMeshObject( meshName );
					Attach( attachedMesh );
				}
			}
			// This comes after base.OnPostCreate, so the owner already has its final transform and
			// is in the map when children are placed relative to it.
			createObjects.CreateObjects( this );
		}

		void CreateStaticGeometry()
		{
			Mesh mesh = MeshManager.Instance.Load( meshName );
			if( mesh == null )
			{
				Log.Warning( "MapGeneralObject: Mesh \"{0}\" cannot be loaded.", meshName );
				return;
			}
			foreach( SubMesh subMesh in mesh.SubMeshes )
			{
				List<MeshNodeSplitter.Batch> batches = new List<MeshNodeSplitter.Batch>();
				// Sub-meshes without their own vertices use the mesh's shared data. The owner's
				// position, rotation and scale go to the splitter, while each static object below
				// gets zero position, identity rotation and unit scale.
				MeshNodeSplitter.SplitMesh( subMesh.UseSharedVertices ? mesh.SharedVertexData : subMesh.VertexData,
					subMesh.IndexData, MaterialManager.Instance.GetByName( subMesh.MaterialName ), Position, Rotation, Scale, batches );
				foreach( MeshNodeSplitter.Batch batch in batches )
				{
					StaticMeshObject staticMeshObject = Map.Instance.CreateStaticMeshObject( batch.Bounds, Vec3.Zero,
						Quat.Identity, new Vec3( 1, 1, 1 ) );
					staticMeshObject.Material = batch.Material;
					staticMeshObject.VertexData = batch.VertexData;
					staticMeshObject.IndexData = batch.IndexData;
					// These are kept only for OnDestroy; nothing here moves them if the object is
					// transformed later.
					staticMeshObjects.Add( staticMeshObject );
				}
			}
		}

		protected override void OnDestroy()
		{
			foreach( StaticMeshObject staticMeshObject in staticMeshObjects )
				Map.Instance.DestroyStaticMeshObject( staticMeshObject );
			staticMeshObjects.Clear();
			base.OnDestroy();
		}
	}

	/// <summary>
	/// Defines the node of the map which creates a map object of a class.
	/// </summary>
	public sealed class MapObjectCreateMapObject : MapObjectCreateObject
	{
		string typeName = "";

		[System.ComponentModel.Category( "Map object" )]
		[System.ComponentModel.Description( "The class of the created map object." )]
		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		internal override string TextBlockName
		{
			get { return global::StringDecoder.DecodeBase64( "bQBhAHAATwBiAGoAZQBjAHQA" ); }
		}

		internal override bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;
			typeName = block.GetAttribute( global::StringDecoder.DecodeBase64( "dAB5AHAAZQA=" ) );
			return true;
		}

		internal override bool OnSave( TextBlock block )
		{
			block.SetAttribute( global::StringDecoder.DecodeBase64( "dAB5AHAAZQA=" ), typeName );
			return base.OnSave( block );
		}

		internal override bool CanCreateObjects()
		{
			// An empty type name blocks creation before the base check is asked.
			return typeName != "" && base.CanCreateObjects();
		}

		internal override object OnCreateObject( MapObject owner )
		{
			// A null result, such as for an unknown class, creates nothing and returns null.
			MapObject obj = MapSystemWorld.CreateMapObject( typeName );
			if( obj == null )
				return null;
			Vec3 position, scale;
			Quat rotation;
			CalculateMatrix( owner, out position, out rotation, out scale );
			// The transform is set before PostCreate, so the object's own first SetTransform and
			// its AddObject to the map use this placement.
			obj.SetTransform( position, rotation, scale );
			obj.PostCreate( false );
			return obj;
		}

		public override string ToString()
		{
			return global::StringDecoder.DecodeBase64( "TQBhAHAAIABvAGIAagBlAGMAdAA6ACAA" ) + typeName;
		}
	}
}
