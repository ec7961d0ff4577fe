using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.MapSystem
{
	/// <summary>
	/// A mesh or particle system on a scene node that follows its map object: its offsets are
	/// applied in the owner's space. A non-zero RemainingTime runs down with the frames and the
	/// object goes when it runs out.
	/// </summary>
	public abstract class MapObjectAttachedObject
	{
		internal MapObject owner;
		Vec3 positionOffset;
		Quat rotationOffset = Quat.Identity;
		Vec3 scaleOffset = new Vec3( 1, 1, 1 );
		float remainingTime;
		internal SceneNode sceneNode;

		public Vec3 PositionOffset
		{
			get { return positionOffset; }
			set { positionOffset = value; UpdateTransform(); }
		}

		public Quat RotationOffset
		{
			get { return rotationOffset; }
			set { rotationOffset = value; UpdateTransform(); }
		}

		public Vec3 ScaleOffset
		{
			get { return scaleOffset; }
			set { scaleOffset = value; UpdateTransform(); }
		}

		public float RemainingTime
		{
			get { return remainingTime; }
			set { remainingTime = value; }
		}

		public SceneNode SceneNode
		{
			get { return sceneNode; }
		}

		internal abstract MovableObject MovableObject { get; }

		/// <summary>Whether the owner's scale scales the object and its offset.</summary>
		internal virtual bool FollowOwnerScale
		{
			get { return true; }
		}

		/// <summary>Whether the owner's rotation turns the object.</summary>
		internal virtual bool FollowOwnerRotation
		{
			get { return true; }
		}

		/// <summary>Puts the scene node where the owner and the offsets say.</summary>
		internal void UpdateTransform()
		{
			if( owner == null || sceneNode == null )
				return;
			Vec3 ownerScale = FollowOwnerScale ? owner.Scale : new Vec3( 1, 1, 1 );
			sceneNode.Position = owner.Position + owner.Rotation * ( positionOffset * ownerScale );
			sceneNode.Rotation = FollowOwnerRotation ? owner.Rotation * rotationOffset : rotationOffset;
			sceneNode.Scale = scaleOffset * ownerScale;
		}

		/// <summary>Makes the scene node for the movable object; a null object makes none.</summary>
		internal void CreateSceneNode( MovableObject movableObject )
		{
			if( movableObject == null )
				return;
			sceneNode = new SceneNode();
			sceneNode.Attach( movableObject );
			UpdateTransform();
		}

		internal void Destroy()
		{
			if( sceneNode == null )
				return;
			MovableObject.Dispose();
			sceneNode.Dispose();
			sceneNode = null;
		}
	}

	public class MapObjectAttachedMesh : MapObjectAttachedObject
	{
		MeshObject meshObject;
		bool useOwnerScale = true;

		public MeshObject MeshObject
		{
			get { return meshObject; }
		}

		internal override MovableObject MovableObject
		{
			get { return meshObject; }
		}

		public bool UseOwnerScale
		{
			get { return useOwnerScale; }
			set { useOwnerScale = value; UpdateTransform(); }
		}

		internal override bool FollowOwnerScale
		{
			get { return useOwnerScale; }
		}

		/// <summary>Loads the mesh; a mesh that cannot be loaded is logged and leaves no object.</summary>
		public void SetMeshObject( string meshName )
		{
			meshObject = SceneManager.Instance.CreateMeshObject( meshName );
			if( meshObject == null )
				Log.Warning( "MapObjectAttachedMesh: Mesh \"{0}\" cannot be loaded.", meshName );
			CreateSceneNode( meshObject );
		}
	}

	public class MapObjectAttachedParticle : MapObjectAttachedObject
	{
		ParticleSystem particleSystem;
		bool ownerRotation;

		internal override MovableObject MovableObject
		{
			get { return particleSystem; }
		}

		/// <summary>Whether the owner's rotation turns the particle system.</summary>
		public bool OwnerRotation
		{
			get { return ownerRotation; }
			set { ownerRotation = value; UpdateTransform(); }
		}

		internal override bool FollowOwnerRotation
		{
			get { return ownerRotation; }
		}

		/// <summary>Creates the particle system from its template; a missing one is logged.</summary>
		public void SetParticleSystem( string particleName )
		{
			particleSystem = SceneManager.Instance.CreateParticleSystem( particleName );
			if( particleSystem == null )
				Log.Warning( "MapObjectAttachedParticle: Particle system \"{0}\" cannot be created.", particleName );
			CreateSceneNode( particleSystem );
		}
	}

	/// <summary>
	/// The setting of an attached mesh.
	/// </summary>
	public class MapObjectTypeAttachedMesh
	{
		/// <summary>A material that replaces the material of one sub-mesh.</summary>
		public class ForceSubMeshMaterial
		{
			int subMeshIndex;
			string materialName = "";

			public int SubMeshIndex
			{
				get { return subMeshIndex; }
				set { subMeshIndex = value; }
			}

			[Editor( typeof( EditorMaterialUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
			public string MaterialName
			{
				get { return materialName; }
				set { materialName = value; }
			}

			public override string ToString()
			{
				return string.Format( "{0}: {1}", subMeshIndex, materialName );
			}
		}

		public class ForceSubMeshMaterialCollectionEditor : PropertyGridUtils.ModalDialogCollectionEditor
		{
			public ForceSubMeshMaterialCollectionEditor()
				: base( typeof( List<ForceSubMeshMaterial> ) )
			{
			}
		}
	}
}
