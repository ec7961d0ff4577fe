using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.MapSystem
{
	public class MapType : EntityType
	{
	}

	public class MapObjectType : EntityType
	{
	}

	/// <summary>
	/// The groups of the octree's object lists; every map object is in the Default group.
	/// </summary>
	public enum FilterGroup
	{
		Default,
	}

	public enum VisibilityDistanceCoefficients
	{
		Normal,
		Double,
	}

	/// <summary>
	/// A layer of the editor that map objects belong to; the editor shows only visible layers.
	/// </summary>
	public class EditorLayer
	{
		EditorLayer parent;
		bool visible = true;

		public EditorLayer( EditorLayer parent )
		{
			this.parent = parent;
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
	}

	/// <summary>
	/// An object of the map: a transform (a unit box scaled, rotated and moved), its bounds in the
	/// map's octree and the meshes and particles attached to it.
	/// </summary>
	public class MapObject : Entity
	{
		[FieldSerialize( "position" )]
		Vec3 position;
		[FieldSerialize( "rotation" )]
		Quat rotation = Quat.Identity;
		[FieldSerialize( "scale" )]
		Vec3 scale = new Vec3( 1, 1, 1 );

		Vec3 oldPosition;
		Quat oldRotation = Quat.Identity;
		Vec3 oldScale = new Vec3( 1, 1, 1 );

		Bounds mapBounds;
		EditorLayer editorLayer;
		VisibilityDistanceCoefficients visibilityDistanceCoefficient;
		internal List<MapObjectAttachedObject> attachedObjects = new List<MapObjectAttachedObject>();

		/// <summary>The octree leaves that hold the object, or null while it is not in the octree.</summary>
		internal List<Map.ROctreeNode> mapNodes;

		public Vec3 Position
		{
			get { return position; }
			set { SetTransform( value, rotation, scale ); }
		}

		public Quat Rotation
		{
			get { return rotation; }
			set { SetTransform( position, value, scale ); }
		}

		public Vec3 Scale
		{
			get { return scale; }
			set { SetTransform( position, rotation, value ); }
		}

		public Vec3 OldPosition
		{
			get { return oldPosition; }
		}

		public Quat OldRotation
		{
			get { return oldRotation; }
		}

		public Vec3 OldScale
		{
			get { return oldScale; }
		}

		public Bounds MapBounds
		{
			get { return mapBounds; }
		}

		public EditorLayer EditorLayer
		{
			get { return editorLayer; }
			set { editorLayer = value; }
		}

		public VisibilityDistanceCoefficients VisibilityDistanceCoefficient
		{
			get { return visibilityDistanceCoefficient; }
			set { visibilityDistanceCoefficient = value; }
		}

		/// <summary>
		/// Runs OnSetTransform even when nothing changes; the values before it become the Old ones.
		/// </summary>
		public void SetTransform( Vec3 position, Quat rotation, Vec3 scale )
		{
			oldPosition = this.position;
			oldRotation = this.rotation;
			oldScale = this.scale;
			OnSetTransform( ref position, ref rotation, ref scale );
		}

		protected virtual void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			position = pos;
			rotation = rot;
			scale = scl;

			Bounds bounds = Bounds.Cleared;
			OnCalculateMapBounds( ref bounds );
			mapBounds = bounds;

			if( mapNodes != null )
				Map.Instance.UpdateObjectNodes( this );
			foreach( MapObjectAttachedObject attachedObject in attachedObjects )
				attachedObject.UpdateTransform();
		}

		protected virtual void OnCalculateMapBounds( ref Bounds bounds )
		{
			bounds = GetBox().ToBounds();
		}

		public Box GetBox()
		{
			return new Box( position, scale * .5f, rotation.ToMat3() );
		}

		public Mat4 GetTransform()
		{
			return new Mat4( Mat3.FromScale( scale ) * rotation.ToMat3(), position );
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( editorLayer == null )
				editorLayer = Map.Instance.RootEditorLayer;
			SetTransform( position, rotation, scale );
			Map.Instance.AddObject( this );
		}

		protected override void OnDestroy()
		{
			foreach( MapObjectAttachedObject attachedObject in attachedObjects )
				attachedObject.Destroy();
			attachedObjects.Clear();
			Map.Instance.RemoveObject( this );
			base.OnDestroy();
		}

		/// <summary>
		/// Attaches a mesh or particle; it follows the object and is destroyed with it.
		/// </summary>
		public void Attach( MapObjectAttachedObject attachedObject )
		{
			attachedObjects.Add( attachedObject );
			attachedObject.owner = this;
			attachedObject.UpdateTransform();
		}

		public void Detach( MapObjectAttachedObject attachedObject )
		{
			if( attachedObjects.Remove( attachedObject ) )
				attachedObject.Destroy();
		}

		/// <summary>
		/// Called each frame for each camera that renders the map.
		/// </summary>
		protected internal virtual void OnRender( Camera camera )
		{
		}

		public virtual bool GetEditorSelectionByRay( Ray ray, out Vec3 pos, ref float priority )
		{
			pos = Vec3.Zero;
			return false;
		}

		public virtual void EditorSelectionDebugRender( bool bigBorder )
		{
			DebugGeometry.Instance.AddBox( GetBox() );
		}
	}

	/// <summary>
	/// A region of the map (its box) that portals join to other zones or to the outdoors; from a
	/// camera inside a zone only what the portals let through is drawn.
	/// </summary>
	public class Zone : MapObject
	{
		internal Box worldBox;
		internal List<Portal> portals = new List<Portal>();
		internal List<Map.ROctreeNode> sceneGraphNodes = new List<Map.ROctreeNode>();

		internal bool visibilityAdded;
		internal bool visibilityMarked;
		internal List<PortalContainer> visibilityPortalContainers = new List<PortalContainer>();

		protected override void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			base.OnSetTransform( ref pos, ref rot, ref scl );
			worldBox = GetBox();
			Map.Instance.needSyncPortalsZonesOccluders = true;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			Map.Instance.zones.Add( this );
			Map.Instance.needSyncPortalsZonesOccluders = true;
		}

		protected override void OnDestroy()
		{
			Map.Instance.zones.Remove( this );
			Map.Instance.needSyncPortalsZonesOccluders = true;
			base.OnDestroy();
		}
	}

	/// <summary>
	/// A box that hides from a camera in its zone what lies behind it.
	/// </summary>
	public class Occluder : MapObject
	{
		[FieldSerialize( "active" )]
		bool active = true;

		internal Box worldBox;
		internal bool visibilityMarked;

		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		protected override void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			base.OnSetTransform( ref pos, ref rot, ref scl );
			worldBox = GetBox();
			Map.Instance.needSyncPortalsZonesOccluders = true;
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			Map.Instance.occluders.Add( this );
			Map.Instance.needSyncPortalsZonesOccluders = true;
		}

		protected override void OnDestroy()
		{
			Map.Instance.occluders.Remove( this );
			Map.Instance.needSyncPortalsZonesOccluders = true;
			base.OnDestroy();
		}
	}
}
