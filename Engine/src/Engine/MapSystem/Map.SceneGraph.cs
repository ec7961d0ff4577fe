using System;
using System.Collections.Generic;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.MapSystem
{
	/// <summary>
	/// A view region seen from the eye: a convex polygon whose edges with the eye bound the part of
	/// space that is seen (through a portal) or hidden (behind an occluder face). Its points run
	/// clockwise as seen from the eye, so the inside of every edge plane is its positive side.
	/// </summary>
	internal class PortalContainer
	{
		internal List<Vec3> points = new List<Vec3>();
		List<Plane> planes = new List<Plane>();
		bool planesGenerated;

		/// <summary>
		/// The plane through the eye and each edge; built once per use of the container.
		/// </summary>
		internal IEnumerable<Plane> GetPlanes( ref Frustum frustum )
		{
			if( !planesGenerated )
			{
				for( int n = 0; n < points.Count; n++ )
					planes.Add( Plane.FromPoints( frustum.Origin, points[ n ], points[ ( n + 1 ) % points.Count ] ) );
				planesGenerated = true;
			}
			return planes;
		}

		internal void Clear()
		{
			points.Clear();
			planes.Clear();
			planesGenerated = false;
		}
	}

	/// <summary>
	/// Hands out containers for one visibility pass; ReleaseAll takes them all back.
	/// </summary>
	internal class PortalContainerPool
	{
		List<PortalContainer> freeItems = new List<PortalContainer>();
		List<PortalContainer> usedItems = new List<PortalContainer>();

		internal PortalContainer Get()
		{
			PortalContainer item;
			if( freeItems.Count != 0 )
			{
				item = freeItems[ freeItems.Count - 1 ];
				freeItems.RemoveAt( freeItems.Count - 1 );
			}
			else
				item = new PortalContainer();
			usedItems.Add( item );
			return item;
		}

		internal void ReleaseAll()
		{
			foreach( PortalContainer item in usedItems )
				item.Clear();
			freeItems.AddRange( usedItems );
			usedItems.Clear();
		}
	}

	/// <summary>
	/// A view of the outdoors: through an outdoor portal's container, or the whole frustum when the
	/// camera is not in a zone (fullVisible).
	/// </summary>
	internal class OutdoorItem
	{
		internal PortalContainer portalContainer;
		internal bool fullVisible;

		internal OutdoorItem( PortalContainer portalContainer, bool fullVisible )
		{
			this.portalContainer = portalContainer;
			this.fullVisible = fullVisible;
		}
	}

	public partial class Map
	{
		/// <summary>
		/// The region of the map that Portal.IsUsedInAnyOcluder looks at: an octree leaf.
		/// </summary>
		internal abstract class Area
		{
			internal abstract List<Occluder> occluders { get; }
		}

		/// <summary>
		/// The octree node as the mesh splitter sees it: child slots and cell bounds.
		/// </summary>
		internal abstract class OctreeNode : Area
		{
			internal abstract OctreeNode[] ChildNodes { get; }
			internal abstract Boundsi CellBounds { get; }
		}

		internal delegate void VisitCellsCallback( OctreeNode node );
		internal delegate void VisitInsideFrustumCallback( ROctreeNode node, bool includeNode );
		internal delegate void VisitInsideConvexCallback( ROctreeNode node );
		internal delegate bool VisitInsideFrustumPortalsCallback( ROctreeNode node, bool includeNode );
		internal delegate void GetAreasDelegate( Area area );
		public delegate void GetObjectsDelegate( MapObject obj );
		/// <summary>Return true to stop at this object.</summary>
		public delegate bool GetStaticMeshObjectsByRayDelegate( StaticMeshObject staticMeshObject, float distance );

		delegate void ObjectToNodesDelegate( MapObject obj );
		delegate void RenderDelegate( Camera camera );
		struct StaticItem1 { }
		struct StaticItem2 { }
		struct StaticItem3 { }
		struct DataItem1 { }
		struct DataItem2 { }
		struct DataItem3 { }
		struct DataItem4 { }
		struct DataItem5 { }

		internal partial class ROctreeNode : OctreeNode
		{
			//visibility pass
			public bool visibilityAdded;
			public bool visibilityFull;
			public List<ZoneItem> visibilityZoneItems;
			public List<OutdoorItem> visibilityOutdoorItems;

			/// <summary>A zone that sees this node through one of its view containers.</summary>
			public struct ZoneItem
			{
				public Zone zone;
				public PortalContainer portalContainer;

				public ZoneItem( Zone zone, PortalContainer portalContainer )
				{
					this.zone = zone;
					this.portalContainer = portalContainer;
				}
			}

			public struct CanSeeThroughHelperItem
			{
			}

			internal override OctreeNode[] ChildNodes
			{
				get { return Children; }
			}

			internal override Boundsi CellBounds
			{
				get { return IndexBounds; }
			}

			internal override List<Occluder> occluders
			{
				get { return Occluders; }
			}
		}

		/// <summary>A free mesh or particle of a create-object list, removed after its life time.</summary>
		class TimedObject
		{
			public MovableObject movableObject;
			public SceneNode sceneNode;
			public float remainingTime;
		}

		internal bool needSyncPortalsZonesOccluders;
		internal List<MapObject> objects = new List<MapObject>();
		HashSet<ROctreeNode> zoneOccluderNodes = new HashSet<ROctreeNode>();
		List<TimedObject> timedObjects = new List<TimedObject>();

		public static Map Instance
		{
			get { return instance; }
		}

		public bool DrawStaticGeometry
		{
			get { return drawStaticGeometry; }
			set { drawStaticGeometry = value; }
		}

		public bool DrawZonesPortalsOccluders
		{
			get { return drawZonesPortalsOccluders; }
			set { drawZonesPortalsOccluders = value; }
		}

		public Vec3 NodeSize
		{
			get { return nodeSize; }
		}

		/// <summary>The bounds of the octree's cells, set when the map's objects are loaded.</summary>
		public Bounds MapBounds
		{
			get { return mapBounds; }
		}

		/// <summary>The octree's leaves by cell index, [z][y][x]; a null slot is a cell with no leaf yet.</summary>
		internal ROctreeNode[][][] Tree
		{
			get { return sceneGraphNodesGrid; }
		}

		internal OctreeNode RootNode
		{
			get { return sceneGraphRootNode; }
		}

		internal EditorLayer RootEditorLayer
		{
			get { return rootEditorLayer; }
		}

		internal void SetVirtualFileName( string fileName )
		{
			virtualFileName = fileName;
			virtualFileDirectory = System.IO.Path.GetDirectoryName( fileName ).Replace( '\\', '/' );
		}

		public string GetVirtualFileDirectory()
		{
			return virtualFileDirectory;
		}

		public string GetRealFileDirectory()
		{
			return System.IO.Path.Combine( VirtualFileSystem.ResourceDirectory, virtualFileDirectory );
		}

		/////////////////////////////////////////
		//octree

		/// <summary>
		/// Builds the octree over the given bounds, widened by nodeBoundsIndents and rounded up to
		/// whole cells of NodeSize, and puts what exists already into it.
		/// </summary>
		internal void InitializeSceneGraph( Bounds bounds )
		{
			if( bounds.IsCleared() )
				bounds = new Bounds( Vec3.Zero );
			Vec3 minimum = bounds.Minimum - nodeBoundsIndents;
			Vec3 cells = ( bounds.Maximum + nodeBoundsIndents - minimum ) / nodeSize;
			sceneGraphGridSize = new Vec3i( Math.Max( 1, (int)Math.Ceiling( cells.X ) ),
				Math.Max( 1, (int)Math.Ceiling( cells.Y ) ), Math.Max( 1, (int)Math.Ceiling( cells.Z ) ) );
			mapBounds = new Bounds( minimum, minimum + sceneGraphGridSize.ToVec3() * nodeSize );

			sceneGraphNodesGrid = new ROctreeNode[ sceneGraphGridSize.Z ][][];
			for( int z = 0; z < sceneGraphGridSize.Z; z++ )
			{
				sceneGraphNodesGrid[ z ] = new ROctreeNode[ sceneGraphGridSize.Y ][];
				for( int y = 0; y < sceneGraphGridSize.Y; y++ )
					sceneGraphNodesGrid[ z ][ y ] = new ROctreeNode[ sceneGraphGridSize.X ];
			}
			sceneGraphRootNode = new ROctreeNode( null, new Boundsi( new Vec3i( 0, 0, 0 ), sceneGraphGridSize ) );
			initialized = true;

			foreach( MapObject obj in objects )
				UpdateObjectNodes( obj );
			foreach( StaticMeshObject staticMeshObject in staticMeshObjects )
				AddStaticMeshToNodes( staticMeshObject );
			foreach( SceneNode sceneNode in SceneManager.Instance.SceneNodes )
				UpdateSceneNode( sceneNode );
			needSyncPortalsZonesOccluders = true;
		}

		/// <summary>
		/// Adds to result the leaves of the cells that the bounds touch (cells outside the map count
		/// as the border cells); create makes the missing leaves.
		/// </summary>
		void GetNodes( Bounds bounds, bool create, List<ROctreeNode> result )
		{
			if( !initialized )
				return;
			Vec3 minimum = ( bounds.Minimum - mapBounds.Minimum ) / nodeSize;
			Vec3 maximum = ( bounds.Maximum - mapBounds.Minimum ) / nodeSize;
			Vec3i size = sceneGraphGridSize;
			GetNodes( new Boundsi( new Vec3i( ClampCell( minimum.X, size.X ), ClampCell( minimum.Y, size.Y ), ClampCell( minimum.Z, size.Z ) ),
				new Vec3i( ClampCell( maximum.X, size.X ), ClampCell( maximum.Y, size.Y ), ClampCell( maximum.Z, size.Z ) ) ), create, result );
		}

		/// <summary>
		/// Adds the leaves of the cells from cells.Minimum to cells.Maximum, both included.
		/// </summary>
		void GetNodes( Boundsi cells, bool create, List<ROctreeNode> result )
		{
			for( int z = cells.Minimum.Z; z <= cells.Maximum.Z; z++ )
			{
				for( int y = cells.Minimum.Y; y <= cells.Maximum.Y; y++ )
				{
					for( int x = cells.Minimum.X; x <= cells.Maximum.X; x++ )
					{
						ROctreeNode leaf = sceneGraphNodesGrid[ z ][ y ][ x ];
						if( leaf == null && create )
						{
							// Only single-cell nodes are missing, so the deepest node that holds the
							// cell is the leaf's parent.
							Vec3i index = new Vec3i( x, y, z );
							Boundsi cell = new Boundsi( index, index + new Vec3i( 1, 1, 1 ) );
							ROctreeNode parent = sceneGraphRootNode.FindNodeByBounds( cell );
							leaf = new ROctreeNode( parent, cell );
							parent.AddChild( leaf );
						}
						if( leaf != null )
							result.Add( leaf );
					}
				}
			}
		}

		static int ClampCell( float value, int count )
		{
			return Math.Max( 0, Math.Min( count - 1, (int)Math.Floor( value ) ) );
		}

		/// <summary>
		/// Calls back the leaf of each cell of the bounds (both ends included), making the missing ones.
		/// </summary>
		internal void VisitCells( Boundsi bounds, VisitCellsCallback callback )
		{
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( bounds, true, leaves );
			foreach( ROctreeNode leaf in leaves )
				callback( leaf );
		}

		void GetNodesByBounds( Bounds bounds, VisitInsideConvexCallback callback )
		{
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( bounds, false, leaves );
			foreach( ROctreeNode leaf in leaves )
				callback( leaf );
		}

		internal void GetAreas( Bounds bounds, GetAreasDelegate callback )
		{
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( bounds, false, leaves );
			foreach( ROctreeNode leaf in leaves )
				callback( leaf );
		}

		static bool IsIntersects( Bounds a, Bounds b )
		{
			return a.Minimum.X <= b.Maximum.X && a.Maximum.X >= b.Minimum.X && a.Minimum.Y <= b.Maximum.Y &&
				a.Maximum.Y >= b.Minimum.Y && a.Minimum.Z <= b.Maximum.Z && a.Maximum.Z >= b.Minimum.Z;
		}

		/// <summary>
		/// Calls back each map object whose bounds meet the bounds, once.
		/// </summary>
		public void GetObjects( Bounds bounds, GetObjectsDelegate callback )
		{
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( bounds, false, leaves );
			HashSet<MapObject> done = new HashSet<MapObject>();
			foreach( ROctreeNode leaf in leaves )
			{
				foreach( MapObject obj in leaf.Objects[ (int)FilterGroup.Default ] )
				{
					if( done.Add( obj ) && IsIntersects( obj.MapBounds, bounds ) )
						callback( obj );
				}
			}
		}

		internal void AddObject( MapObject obj )
		{
			objects.Add( obj );
			obj.mapNodes = new List<ROctreeNode>();
			UpdateObjectNodes( obj );
		}

		internal void RemoveObject( MapObject obj )
		{
			objects.Remove( obj );
			if( obj.mapNodes != null )
			{
				foreach( ROctreeNode leaf in obj.mapNodes )
				{
					leaf.Objects[ (int)FilterGroup.Default ].Remove( obj );
					leaf.DecreaseItemCount();
				}
				obj.mapNodes = null;
			}
		}

		/// <summary>
		/// Moves the object to the leaves of its current bounds.
		/// </summary>
		internal void UpdateObjectNodes( MapObject obj )
		{
			foreach( ROctreeNode leaf in obj.mapNodes )
			{
				leaf.Objects[ (int)FilterGroup.Default ].Remove( obj );
				leaf.DecreaseItemCount();
			}
			obj.mapNodes.Clear();
			GetNodes( obj.MapBounds, true, obj.mapNodes );
			foreach( ROctreeNode leaf in obj.mapNodes )
			{
				leaf.Objects[ (int)FilterGroup.Default ].AddLast( obj );
				leaf.IncreaseItemCount();
			}
		}

		/// <summary>
		/// Puts a scene node into the leaves of its world bounds; _MapData keeps them.
		/// </summary>
		void UpdateSceneNode( SceneNode sceneNode )
		{
			RemoveSceneNode( sceneNode );
			Bounds bounds = sceneNode.GetWorldBounds();
			if( bounds.IsCleared() )
				return;
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( bounds, true, leaves );
			foreach( ROctreeNode leaf in leaves )
			{
				leaf.SceneNodes.AddLast( sceneNode );
				leaf.IncreaseItemCount();
			}
			sceneNode._MapData = leaves;
		}

		static void RemoveSceneNode( SceneNode sceneNode )
		{
			List<ROctreeNode> leaves = sceneNode._MapData as List<ROctreeNode>;
			if( leaves == null )
				return;
			foreach( ROctreeNode leaf in leaves )
			{
				leaf.SceneNodes.Remove( sceneNode );
				leaf.DecreaseItemCount();
			}
			sceneNode._MapData = null;
		}

		/// <summary>
		/// The renderer's scene graph step: scene nodes created, moved or destroyed since the last
		/// frame change their leaves.
		/// </summary>
		void SceneManager_UpdateSceneGraph( Camera camera )
		{
			SceneManager manager = SceneManager.Instance;
			foreach( SceneNode sceneNode in manager._LastDestroyedSceneNodes )
				RemoveSceneNode( sceneNode );
			foreach( SceneNode sceneNode in manager._LastCreatedSceneNodes )
				UpdateSceneNode( sceneNode );
			foreach( SceneNode sceneNode in manager._LastTransformChangedSceneNodes )
				UpdateSceneNode( sceneNode );
		}

		/////////////////////////////////////////
		//static geometry

		/// <summary>
		/// A static mesh object in the leaves of its bounds; its geometry, set later, is disposed with it.
		/// </summary>
		public StaticMeshObject CreateStaticMeshObject( Bounds bounds, Vec3 position, Quat rotation, Vec3 scale )
		{
			StaticMeshObject staticMeshObject = new StaticMeshObject( bounds, position, rotation, scale, null, null, null, true );
			staticMeshObjects.Add( staticMeshObject );
			AddStaticMeshToNodes( staticMeshObject );
			return staticMeshObject;
		}

		void AddStaticMeshToNodes( StaticMeshObject staticMeshObject )
		{
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( staticMeshObject.Bounds, true, leaves );
			foreach( ROctreeNode leaf in leaves )
				leaf.AddStaticMesh( staticMeshObject );
			staticMeshObject._MapData = leaves;
		}

		public void DestroyStaticMeshObject( StaticMeshObject staticMeshObject )
		{
			foreach( ROctreeNode leaf in (List<ROctreeNode>)staticMeshObject._MapData )
				leaf.RemoveStaticMesh( staticMeshObject );
			staticMeshObjects.Remove( staticMeshObject );
			staticMeshObject.Dispose();
		}

		/// <summary>
		/// Calls back the static mesh objects whose bounds the ray (origin to origin + direction)
		/// meets, nearest first, until the callback returns true; returns whether one did.
		/// </summary>
		public bool GetStaticMeshObjectsByRay( Ray ray, GetStaticMeshObjectsByRayDelegate callback )
		{
			Bounds rayBounds = new Bounds( ray.Origin );
			rayBounds.Add( ray.Origin + ray.Direction );
			List<ROctreeNode> leaves = new List<ROctreeNode>();
			GetNodes( rayBounds, false, leaves );

			HashSet<StaticMeshObject> done = new HashSet<StaticMeshObject>();
			List<StaticMeshObjectRayItem> items = new List<StaticMeshObjectRayItem>();
			foreach( ROctreeNode leaf in leaves )
			{
				foreach( StaticMeshObject staticMeshObject in leaf.StaticMeshes )
				{
					float scale1, scale2;
					if( done.Add( staticMeshObject ) && new Box( staticMeshObject.Bounds ).RayIntersection( ray, out scale1, out scale2 ) &&
						scale2 >= 0 && scale1 <= 1 )
					{
						StaticMeshObjectRayItem item;
						item.Distance = Math.Max( scale1, 0 ) * ray.Direction.Length();
						item.StaticMeshObject = staticMeshObject;
						items.Add( item );
					}
				}
			}
			items.Sort( delegate( StaticMeshObjectRayItem a, StaticMeshObjectRayItem b ) { return a.Distance.CompareTo( b.Distance ); } );
			foreach( StaticMeshObjectRayItem item in items )
			{
				if( callback( item.StaticMeshObject, item.Distance ) )
					return true;
			}
			return false;
		}

		/////////////////////////////////////////
		//objects with a life time

		void AddTimedObject( MovableObject movableObject, SceneNode sceneNode, float lifeTime )
		{
			TimedObject item = new TimedObject();
			item.movableObject = movableObject;
			item.sceneNode = sceneNode;
			item.remainingTime = lifeTime;
			timedObjects.Add( item );
		}

		/// <summary>
		/// Keeps a free mesh of a create-object list for its life time (0: while the map exists).
		/// </summary>
		internal void AddTimedMeshObject( MeshObject meshObject, SceneNode sceneNode, float lifeTime )
		{
			AddTimedObject( meshObject, sceneNode, lifeTime );
		}

		/// <summary>
		/// Keeps a free particle system of a create-object list for its life time (0: while the map exists).
		/// </summary>
		internal void AddTimedParticleSystem( ParticleSystem particleSystem, SceneNode sceneNode, float lifeTime )
		{
			AddTimedObject( particleSystem, sceneNode, lifeTime );
		}

		static void DestroyTimedObject( TimedObject item )
		{
			item.movableObject.Dispose();
			item.sceneNode.Dispose();
		}

		/// <summary>
		/// After each frame the life times run down by the frame's time; what has run out goes.
		/// </summary>
		void RendererWorld_AfterRenderFrame()
		{
			float delta = RendererWorld.Instance.LastRenderTime - RendererWorld.Instance.LastButOneRenderTime;
			foreach( TimedObject item in timedObjects.ToArray() )
			{
				if( item.remainingTime == 0 )
					continue;
				item.remainingTime -= delta;
				if( item.remainingTime <= 0 )
				{
					timedObjects.Remove( item );
					DestroyTimedObject( item );
				}
			}
			foreach( MapObject obj in objects.ToArray() )
			{
				foreach( MapObjectAttachedObject attachedObject in obj.attachedObjects.ToArray() )
				{
					if( attachedObject.RemainingTime == 0 )
						continue;
					attachedObject.RemainingTime -= delta;
					if( attachedObject.RemainingTime <= 0 )
						obj.Detach( attachedObject );
				}
			}
		}

		/////////////////////////////////////////
		//portals, zones and occluders

		/// <summary>
		/// Puts each zone and occluder into the leaves of its bounds and links the portals to the
		/// zones that hold their corners.
		/// </summary>
		void SyncPortalsZonesOccluders()
		{
			foreach( ROctreeNode leaf in zoneOccluderNodes )
			{
				for( int n = 0; n < leaf.Zones.Count + leaf.Occluders.Count; n++ )
					leaf.DecreaseItemCount();
				leaf.Zones.Clear();
				leaf.Occluders.Clear();
			}
			zoneOccluderNodes.Clear();

			List<ROctreeNode> leaves = new List<ROctreeNode>();
			foreach( Zone zone in zones )
			{
				zone.portals.Clear();
				zone.sceneGraphNodes.Clear();
				GetNodes( zone.MapBounds, true, zone.sceneGraphNodes );
				leaves.AddRange( zone.sceneGraphNodes );
			}
			foreach( ROctreeNode leaf in leaves )
				AddToZoneOccluderNode( leaf );
			foreach( Zone zone in zones )
			{
				foreach( ROctreeNode leaf in zone.sceneGraphNodes )
				{
					leaf.Zones.Add( zone );
					leaf.IncreaseItemCount();
				}
			}
			foreach( Occluder occluder in occluders )
			{
				leaves.Clear();
				GetNodes( occluder.MapBounds, true, leaves );
				foreach( ROctreeNode leaf in leaves )
				{
					AddToZoneOccluderNode( leaf );
					leaf.Occluders.Add( occluder );
					leaf.IncreaseItemCount();
				}
			}
			foreach( Portal portal in portals )
				portal.UpdateZones();
			needSyncPortalsZonesOccluders = false;
		}

		void AddToZoneOccluderNode( ROctreeNode leaf )
		{
			if( zoneOccluderNodes.Add( leaf ) )
			{
				if( leaf.Zones == null )
					leaf.Zones = new List<Zone>();
				if( leaf.Occluders == null )
					leaf.Occluders = new List<Occluder>();
			}
		}

		/// <summary>
		/// Records a view of the outdoors; the outdoor leaves are found once all views are known.
		/// </summary>
		void GetObjectsForFrustum_Outdoor( PortalContainer portalContainer, Portal portal )
		{
			outdoorItems.Add( new OutdoorItem( portalContainer, portal == null ) );
		}

		/// <summary>
		/// Marks the leaves in the frustum that an outdoor view reaches; a leaf wholly in the frustum
		/// and seen with the whole frustum is fully visible.
		/// </summary>
		void GetObjectsForFrustum_OutdoorItems()
		{
			sceneGraphRootNode.VisitInsideFrustum( ref visibilityFrustumLocal, true, delegate( ROctreeNode node, bool includeNode )
			{
				foreach( OutdoorItem item in outdoorItems )
				{
					if( !item.fullVisible && IsCulledByPortalContainer( item.portalContainer, node.WorldBounds ) )
						continue;
					if( node.visibilityOutdoorItems == null )
						node.visibilityOutdoorItems = new List<OutdoorItem>();
					node.visibilityOutdoorItems.Add( item );
					if( item.fullVisible && includeNode )
						node.visibilityFull = true;
					if( !node.visibilityAdded )
					{
						visibleSceneGraphNodes.Add( node );
						node.visibilityAdded = true;
					}
				}
			} );
		}

		/// <summary>
		/// Adds a container for each face of the occluder's box that looks at the eye: what lies
		/// behind a face, inside its edges, is hidden.
		/// </summary>
		void AddOccluderPortalContainers( Box box, List<PortalContainer> containers )
		{
			Vec3 eye = visibilityFrustumLocal.Origin;
			Vec3[] axes = new Vec3[] { box.Axis.Item0 * box.Extents.X, box.Axis.Item1 * box.Extents.Y, box.Axis.Item2 * box.Extents.Z };
			for( int n = 0; n < 6; n++ )
			{
				Vec3 normal = n < 3 ? axes[ n % 3 ] : -axes[ n % 3 ];
				Vec3 faceCenter = box.Center + normal;
				if( Vec3.Dot( eye - faceCenter, normal ) <= 0 )
					continue;
				Vec3 u = axes[ ( n + 1 ) % 3 ], v = axes[ ( n + 2 ) % 3 ];
				PortalContainer container = portalContainerPool.Get();
				container.points.Add( faceCenter - u - v );
				container.points.Add( faceCenter + u - v );
				container.points.Add( faceCenter + u + v );
				container.points.Add( faceCenter - u + v );
				if( Plane.FromPoints( eye, container.points[ 0 ], container.points[ 1 ] ).GetDistance( faceCenter ) < 0 )
					container.points.Reverse();
				containers.Add( container );
			}
		}

		/// <summary>
		/// False when the box lies behind an occluder face and inside all of its edge planes.
		/// </summary>
		bool IsBoxNotOccluded( List<PortalContainer> containers, Box box )
		{
			Vec3 eye = visibilityFrustumLocal.Origin;
			foreach( PortalContainer container in containers )
			{
				Plane face = Plane.FromPoints( container.points[ 0 ], container.points[ 1 ], container.points[ 2 ] );
				Plane.Side behind = face.GetDistance( eye ) > 0 ? Plane.Side.Negative : Plane.Side.Positive;
				if( box.GetPlaneSide( face ) != behind )
					continue;
				bool inside = true;
				foreach( Plane plane in container.GetPlanes( ref visibilityFrustumLocal ) )
				{
					if( box.GetPlaneSide( plane ) != Plane.Side.Positive )
					{
						inside = false;
						break;
					}
				}
				if( inside )
					return false;
			}
			return true;
		}

		/////////////////////////////////////////
		//renderer

		/// <summary>
		/// The camera's frustum: X forward, Y left, Z up, with the half sizes at the far distance.
		/// </summary>
		static Frustum GetCameraFrustum( Camera camera )
		{
			float tan = (float)Math.Tan( MathFunctions.DegToRad( camera.Fov ) * .5f );
			Vec3 direction = camera.Direction, up = camera.Up;
			float far = camera.FarClipDistance;
			return new Frustum( camera.Position, new Mat3( direction, Vec3.Cross( up, direction ), up ),
				camera.NearClipDistance, far, far * tan * camera.AspectRatio, far * tan );
		}

		/// <summary>
		/// The renderer's find-visible-objects step for a camera: with the camera in a zone the
		/// zones, portals and occluders decide what is seen, else the frustum does; what is seen is
		/// queued.
		/// </summary>
		void SceneManager_FindVisibleObjects( Camera camera, bool onlyShadowCasters )
		{
			if( needSyncPortalsZonesOccluders )
				SyncPortalsZonesOccluders();

			renderCamera = camera;
			visibilityFrustumLocal = GetCameraFrustum( camera );
			if( increaseCounter == int.MaxValue )
				ResetGetSceneObjectsCounters();
			increaseCounter++;

			bool insideZone = false;
			if( camera.AllowZonesAndPortalsSceneManagement )
			{
				foreach( Zone zone in zones )
					insideZone |= zone.worldBox.IsContainsPoint( camera.Position );
			}

			tempSceneNodes.Clear();
			tempStaticMeshObjects.Clear();
			int nodeCount;
			if( insideZone )
				nodeCount = GetObjectsForFrustumByPortals( onlyShadowCasters, tempSceneNodes, tempStaticMeshObjects );
			else
				nodeCount = GetObjectsForFrustum( onlyShadowCasters, tempSceneNodes, tempStaticMeshObjects );
			foreach( SceneNode sceneNode in tempSceneNodes )
				sceneNode._AddToCurrentRenderQueue( camera, onlyShadowCasters );
			foreach( StaticMeshObject staticMeshObject in tempStaticMeshObjects )
				staticMeshObject._AddToCurrentRenderQueue( camera, onlyShadowCasters );

			if( camera == RendererWorld.Instance.DefaultCamera )
			{
				statisticSceneNodesCount = tempSceneNodes.Count;
				statisticStaticMeshObjectsCount = tempStaticMeshObjects.Count;
				statisticSceneGraphNodesCount = nodeCount;
				foreach( MapObject obj in objects.ToArray() )
					obj.OnRender( camera );
				foreach( Portal portal in portals )
					portal.OnDebugRender( camera );
			}
		}

		/// <summary>
		/// Ends the loading: links the portals to their zones, joins the map to the renderer and
		/// sets the default camera from the map's camera settings.
		/// </summary>
		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			if( needSyncPortalsZonesOccluders && initialized )
				SyncPortalsZonesOccluders();

			SceneManager.Instance._UpdateSceneGraph = SceneManager_UpdateSceneGraph;
			SceneManager.Instance._FindVisibleObjects = SceneManager_FindVisibleObjects;
			RendererWorld.Instance.AfterRenderFrame += RendererWorld_AfterRenderFrame;

			Camera camera = RendererWorld.Instance.DefaultCamera;
			if( fov != 0 )
				camera.Fov = fov;
			if( nearFarClipDistance.Maximum != 0 )
			{
				camera.NearClipDistance = nearFarClipDistance.Minimum;
				camera.FarClipDistance = nearFarClipDistance.Maximum;
			}
			camera.Position = editorCameraPosition;
			float horizontal = editorCameraDirection.Horizontal, vertical = editorCameraDirection.Vertical;
			camera.Direction = new Vec3( MathFunctions.Cos( vertical ) * MathFunctions.Cos( horizontal ),
				MathFunctions.Cos( vertical ) * MathFunctions.Sin( horizontal ), MathFunctions.Sin( vertical ) );
		}

		/// <summary>
		/// Destroys the objects, the free objects and the static geometry, and leaves the renderer.
		/// </summary>
		protected override void OnDestroy()
		{
			foreach( MapObject obj in objects.ToArray() )
				obj.SetDeleted();
			foreach( TimedObject item in timedObjects )
				DestroyTimedObject( item );
			timedObjects.Clear();
			foreach( StaticMeshObject staticMeshObject in staticMeshObjects.ToArray() )
				DestroyStaticMeshObject( staticMeshObject );

			if( SceneManager.Instance != null )
			{
				if( SceneManager.Instance._FindVisibleObjects != null && SceneManager.Instance._FindVisibleObjects.Target == this )
				{
					SceneManager.Instance._FindVisibleObjects = null;
					SceneManager.Instance._UpdateSceneGraph = null;
				}
				foreach( SceneNode sceneNode in SceneManager.Instance.SceneNodes )
					sceneNode._MapData = null;
			}
			if( RendererWorld.Instance != null )
				RendererWorld.Instance.AfterRenderFrame -= RendererWorld_AfterRenderFrame;

			initialized = false;
			if( instance == this )
				instance = null;
			base.OnDestroy();
		}
	}
}
