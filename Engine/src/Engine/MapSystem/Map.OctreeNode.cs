/*
 * Builds and queries a spatial tree over an integer grid of map cells, plus the portal polygons
 * and pool used while walking it. Each ROctreeNode halves its index box along every axis longer
 * than one cell, and a node with no Children is treated as a leaf that holds objects, scene nodes
 * and static meshes. Adding or removing a leaf item updates ItemCount on the leaf and all its
 * ancestors, so the frustum, convex and portal walks can skip subtrees that hold nothing.
 * PortalFrustum keeps a polygon and lazily caches its edge planes, area and center until Clear is
 * called. PortalFrustumPool hands these out and takes all of them back in one FreeAll call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.MapSystem
{
	/// <summary>
	/// Represents a map.
	/// Map is a space and a container for the all map objects.
	/// </summary>
	/// <remarks>
	/// Map is organized as an octree.
	/// </remarks>
	public partial class Map : Entity
	{
		/////////////////////////////////////////

		struct StaticMeshObjectRayItem
		{
			public float Distance;
			public StaticMeshObject StaticMeshObject;
		}

		/////////////////////////////////////////

		struct BillboardSetItem
		{
			public BillboardSet BillboardSet;
			public SceneNode SceneNode;
			public float Time;
		}

		/////////////////////////////////////////

		struct RibbonTrailItem
		{
			public RibbonTrail RibbonTrail;
			public SceneNode SceneNode;
			public SceneNode ParentSceneNode;
			public float Time;
		}

		/////////////////////////////////////////
		#region Nested class ROctreeNode

		internal partial class ROctreeNode
		{
			public ROctreeNode Parent;
			/// <summary>
			/// Holds 2, 4 or 8 slots, one per split box; a slot can be null, so every walk checks
			/// for null.
			/// </summary>
			public ROctreeNode[] Children;
			public Boundsi IndexBounds; //in leaf nodes has size = Vec3i.One
			public Bounds WorldBounds;

			//for leafs only
			public LinkedList<MapObject>[] Objects;
			public LinkedList<SceneNode> SceneNodes;
			public List<Zone> Zones;
			public List<Portal> Portals;
			public List<Occluder> Occluders;
			public List<StaticMeshObject> StaticMeshes;

			/// <summary>
			/// Counts the items stored in this node's whole subtree, kept up by IncreaseItemCount
			/// and DecreaseItemCount.
			/// </summary>
			public int ItemCount;
			public bool PortalDataGenerated;
			public bool CanSeeThroughIsCalculated;
			public List<ObjectHideHelperItem> ObjectHideHelperItems;
			public List<CanSeeThroughHelperItem> CanSeeThroughHelperItems;

			/////////////////

			public struct ObjectHideHelperItem
			{
				public Zone Zone;
				public PortalFrustum PortalFrustum;

				public ObjectHideHelperItem( Zone zone, PortalFrustum portalFrustum )
				{
					Zone = zone;
					PortalFrustum = portalFrustum;
				}
			}

			/////////////////

			public ROctreeNode( ROctreeNode parent, Boundsi indexBounds )
			{
				// Recursively builds the subtree for indexBounds, and WorldBounds is computed last
				// from the index box.
				Parent = parent;
				IndexBounds = indexBounds;

				Vec3i size = indexBounds.GetSize();
				Trace.Assert( size.X >= 1 );
				Trace.Assert( size.Y >= 1 );
				Trace.Assert( size.Z >= 1 );

				bool isX = size.X > 1;
				bool isY = size.Y > 1;
				bool isZ = size.Z > 1;

				if( isX || isY || isZ )
				{
					// A box of size (4,4,1) starting at (0,0,0) gets center (2,2,0); the X pass
					// gives two boxes meeting at x=2, and the Y pass splits each of them at y=2,
					// giving four 2x2x1 boxes. An odd size of 3 splits into parts of 1 and 2.
					Vec3i center = indexBounds.Minimum + size / 2;

					List<Boundsi> boundses = new List<Boundsi>();
					boundses.Add( indexBounds );

					if( isX )
					{
						List<Boundsi> newBoundses = new List<Boundsi>( boundses.Count * 2 );
						foreach( Boundsi b in boundses )
						{
							newBoundses.Add( new Boundsi( b.Minimum,
								new Vec3i( center.X, b.Maximum.Y, b.Maximum.Z ) ) );
							newBoundses.Add( new Boundsi( new Vec3i( center.X, b.Minimum.Y, b.Minimum.Z ), b.Maximum ) );
						}
						boundses = newBoundses;
					}

					if( isY )
					{
						List<Boundsi> newBoundses = new List<Boundsi>( boundses.Count * 2 );
						foreach( Boundsi b in boundses )
						{
							newBoundses.Add( new Boundsi( b.Minimum,
								new Vec3i( b.Maximum.X, center.Y, b.Maximum.Z ) ) );
							newBoundses.Add( new Boundsi( new Vec3i( b.Minimum.X, center.Y, b.Minimum.Z ), b.Maximum ) );
						}
						boundses = newBoundses;
					}

					if( isZ )
					{
						List<Boundsi> newBoundses = new List<Boundsi>( boundses.Count * 2 );
						foreach( Boundsi b in boundses )
						{
							newBoundses.Add( new Boundsi( b.Minimum,
								new Vec3i( b.Maximum.X, b.Maximum.Y, center.Z ) ) );
							newBoundses.Add( new Boundsi( new Vec3i( b.Minimum.X, b.Minimum.Y, center.Z ), b.Maximum ) );
						}
						boundses = newBoundses;
					}

					// A box is split only along axes longer than one cell, so the slot count is 2
					// to the power of the number of split axes.
					Children = new ROctreeNode[ boundses.Count ];
					for( int n = 0; n < boundses.Count; n++ )
					{
						Boundsi bounds = boundses[ n ];
						Vec3i size2 = bounds.GetSize();
						// A box of one cell in every axis gets no node here and its slot stays
						// null; AddChild fills the first null slot later.
						if( size2.X <= 1 && size2.Y <= 1 && size2.Z <= 1 )
							continue;

						Children[ n ] = new ROctreeNode( this, bounds );
					}
				}
				else
				{
					// Reached only when this node's own box is one cell in every axis; the node
					// registers itself in Instance.Tree, indexed Z, then Y, then X.
					Vec3i index = indexBounds.Minimum;
					Instance.Tree[ index.Z ][ index.Y ][ index.X ] = this;

					// Only the FilterGroup.Default slot gets a list; the other nine entries start
					// null.
					Objects = new LinkedList<MapObject>[ 10 ];
					Objects[ (int)FilterGroup.Default ] = new LinkedList<MapObject>();
					SceneNodes = new LinkedList<SceneNode>();
					StaticMeshes = new List<StaticMeshObject>();
				}

				//вычисление WorldBounds
				{
					// With NodeSize (10,10,10), a node starting at index (2,0,0) gets a world
					// minimum of MapBounds.Minimum plus (20,0,0).
					Vec3 nodeSize = Instance.NodeSize;
					WorldBounds = Instance.MapBounds.Minimum + new Bounds( indexBounds.Minimum.ToVec3() * nodeSize,
						indexBounds.Maximum.ToVec3() * nodeSize );
				}
			}

			public void AddChild( ROctreeNode node )
			{
				// Places the node in the first empty child slot and asserts if every slot is
				// taken.
				Trace.Assert( Children != null );

				for( int n = 0; n < Children.Length; n++ )
				{
					if( Children[ n ] == null )
					{
						Children[ n ] = node;
						return;
					}
				}
				Trace.Assert( false );
			}

			/// <summary>
			/// Adds one to this node and every ancestor, so ItemCount counts the items in
			/// the whole subtree. A zero means the subtree is empty and the walks may skip it.
			/// </summary>
			public void IncreaseItemCount()
			{
				ROctreeNode node = this;
				do
				{
					node.ItemCount++;
					node = node.Parent;
				}
				while( node != null );
			}

			/// <summary>
			/// This is the reverse of IncreaseItemCount for the same chain. Every decrement must
			/// match an earlier increment, or a counter goes negative.
			/// </summary>
			public void DecreaseItemCount()
			{
				ROctreeNode node = this;
				do
				{
					node.ItemCount--;
					Trace.Assert( node.ItemCount >= 0 );
					node = node.Parent;
				}
				while( node != null );
			}

			/// <summary>
			/// Descends through the first child whose index box contains bounds and returns the
			/// deepest such node; if no child contains it, this node is returned, even when this
			/// node does not contain it either.
			/// </summary>
			public ROctreeNode FindNodeByBounds( Boundsi bounds )
			{
				if( Children != null )
				{
					foreach( ROctreeNode node in Children )
					{
						if( node != null && node.IndexBounds.IsContainsBounds( bounds ) )
							return node.FindNodeByBounds( bounds );
					}
				}
				return this;
			}

			///////////////

			void VisitInsideFrustum( ref Frustum frustum, bool skipEmptyNodes,
				bool includeNode, VisitInsideFrustumCallback callback )
			{
				// Descends until it reaches nodes with no Children, and only those get the
				// callback.
				if( Children != null )
				{
					foreach( ROctreeNode node in Children )
					{
						if( node == null )
							continue;

						// Skips subtrees with nothing in them, but only when the caller asks for
						// it.
						if( node.ItemCount == 0 && skipEmptyNodes )
							continue;

						// The parent lies fully inside the frustum, so every descendant does too
						// and no further tests are made.
						if( includeNode )
						{
							node.VisitInsideFrustum( ref frustum, skipEmptyNodes, true, callback );
						}
						else
						{
							Bounds box = node.WorldBounds;

							// Boxes that fail this test are dropped with their whole subtree.
							if( frustum.IsIntersectsFast( box ) )
							{
								// The nested checks act as an AND over all eight corners and stop
								// at the first corner that fails. If all pass, the frustum is
								// convex, so the box is fully inside and its descendants skip
								// testing.
								bool includeNode2 = false;
								if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Minimum.Y, box.Minimum.Z ) ) )
								{
									if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Minimum.Y, box.Maximum.Z ) ) )
									{
										if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Maximum.Y, box.Minimum.Z ) ) )
										{
											if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Maximum.Y, box.Maximum.Z ) ) )
											{
												if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Minimum.Y, box.Minimum.Z ) ) )
												{
													if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Minimum.Y, box.Maximum.Z ) ) )
													{
														if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Maximum.Y, box.Minimum.Z ) ) )
														{
															if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Maximum.Y, box.Maximum.Z ) ) )
															{
																includeNode2 = true;
															}
														}
													}
												}
											}
										}
									}
								}

								node.VisitInsideFrustum( ref frustum, skipEmptyNodes, includeNode2, callback );
							}
						}
					}
					// Inner nodes return here without a callback.
					return;
				}

				callback( this, includeNode );
			}

			/// <summary>
			/// The node this is called on is not tested against the frustum; only its descendants
			/// are.
			/// </summary>
			public void VisitInsideFrustum( ref Frustum frustum, bool skipEmptyNodes,
				VisitInsideFrustumCallback callback )
			{
				VisitInsideFrustum( ref frustum, skipEmptyNodes, false, callback );
			}

			///////////////

			void VisitInsideConvexRecursive( Plane[] planes, bool skipEmptyNodes, VisitInsideConvexCallback callback )
			{
				// A child is dropped if its world box lies entirely on the negative side of any
				// single plane; as with the frustum walk, only nodes without Children get the
				// callback.
				if( Children != null )
				{
					foreach( ROctreeNode node in Children )
					{
						if( node == null )
							continue;

						if( node.ItemCount == 0 && skipEmptyNodes )
							continue;

						//intersection test

						bool outOfPlanes = false;
						foreach( Plane plane in planes )
						{
							if( node.WorldBounds.GetPlaneSide( plane ) == Plane.Side.Negative )
							{
								outOfPlanes = true;
								break;
							}
						}

						if( outOfPlanes )
							continue;

						node.VisitInsideConvexRecursive( planes, skipEmptyNodes, callback );
					}
					return;
				}

				callback( this );
			}

			public void VisitInsideConvex( Plane[] planes, bool skipEmptyNodes, VisitInsideConvexCallback callback )
			{
				VisitInsideConvexRecursive( planes, skipEmptyNodes, callback );
			}

			///////////////

			void VisitPortals( ref Frustum frustum, bool skipEmptyNodes, bool includeNode,
				VisitInsideFrustumPortalsCallback callback )
			{
				// Unlike VisitInsideFrustum, the callback runs on every node reached, inner ones
				// included, before its children, and a false result stops the descent into that
				// subtree.
				if( !callback( this, includeNode ) )
					return;

				if( Children != null )
				{
					foreach( ROctreeNode node in Children )
					{
						if( node == null )
							continue;

						if( node.ItemCount == 0 && skipEmptyNodes )
							continue;

						if( includeNode )
						{
							node.VisitPortals( ref frustum, skipEmptyNodes, true, callback );
						}
						else
						{
							Bounds box = node.WorldBounds;

							if( frustum.IsIntersectsFast( box ) )
							{
								bool includeNode2 = false;
								if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Minimum.Y, box.Minimum.Z ) ) )
								{
									if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Minimum.Y, box.Maximum.Z ) ) )
									{
										if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Maximum.Y, box.Minimum.Z ) ) )
										{
											if( frustum.IsIntersectsFast( new Vec3( box.Minimum.X, box.Maximum.Y, box.Maximum.Z ) ) )
											{
												if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Minimum.Y, box.Minimum.Z ) ) )
												{
													if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Minimum.Y, box.Maximum.Z ) ) )
													{
														if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Maximum.Y, box.Minimum.Z ) ) )
														{
															if( frustum.IsIntersectsFast( new Vec3( box.Maximum.X, box.Maximum.Y, box.Maximum.Z ) ) )
															{
																includeNode2 = true;
															}
														}
													}
												}
											}
										}
									}
								}

								node.VisitPortals( ref frustum, skipEmptyNodes, includeNode2, callback );
							}
						}
					}
				}
			}

			/// <summary>
			/// The starting node is always passed to the callback with includeNode false, whatever
			/// its ItemCount.
			/// </summary>
			public void VisitPortals( ref Frustum frustum, bool skipEmptyNodes,
				VisitInsideFrustumPortalsCallback callback )
			{
				VisitPortals( ref frustum, skipEmptyNodes, false, callback );
			}

			///////////////

			public void VisitAllNodes( VisitInsideConvexCallback callback )
			{
				// Visits children before their parent, includes inner nodes, and ignores
				// ItemCount.
				if( Children != null )
				{
					foreach( ROctreeNode node in Children )
					{
						if( node != null )
						{
							node.VisitAllNodes( callback );
						}
					}
				}

				callback( this );
			}

			///////////////

			public void AddStaticMesh( StaticMeshObject mesh )
			{
				// Only valid on a node without Children. Adding the same mesh twice stores it
				// twice and counts it twice.
				Trace.Assert( Children == null );

				StaticMeshes.Add( mesh );

				IncreaseItemCount();
			}

			public void RemoveStaticMesh( StaticMeshObject mesh )
			{
				// List.Remove takes out only the first matching entry.
				bool removed = StaticMeshes.Remove( mesh );
				Trace.Assert( removed );

				DecreaseItemCount();
			}
		}

		#endregion

		/////////////////////////////////////////
		#region Nested class PortalFrustum

		internal class PortalFrustum
		{
			/// <summary>
			/// Despite its name, pointsGenerated marks the planes list as built from the current
			/// Points, and planesGenerated marks clipPlane as set.
			/// </summary>
			bool pointsGenerated;
			bool planesGenerated;
			Plane clipPlane;
			bool centerGenerated;
			Vec3 center;

			public List<Vec3> Points = new List<Vec3>();
			List<Plane> planes = new List<Plane>();
			float areaGenerated = -1;

			///////////////

			public List<Plane> GetPlanes( ref Frustum frustum )
			{
				// Once built, the planes are returned unchanged even if a later call passes a
				// frustum with another origin, until Clear resets the flag.
				if( !pointsGenerated )
				{
					// Reuses the existing list: extra entries from a larger earlier polygon are
					// trimmed and the rest are overwritten.
					while( planes.Count > Points.Count )
						planes.RemoveAt( planes.Count - 1 );

					for( int n = 0; n < Points.Count; n++ )
					{
						// Each plane passes through the frustum origin and one polygon edge, and
						// the last edge wraps around; with 4 points, plane 3 uses Points[3] and
						// Points[0].
						Plane p = Plane.FromPoints( frustum.Origin, Points[ n ],
							Points[ ( n + 1 ) % Points.Count ] );

						if( n < planes.Count )
							planes[ n ] = p;
						else
							planes.Add( p );
					}

					pointsGenerated = true;
				}

				return planes;
			}

			public Plane GetClipPlane()
			{
				Trace.Assert( planesGenerated );
				return clipPlane;
			}

			public void SetClipPlane( Plane plane )
			{
				clipPlane = plane;
				planesGenerated = true;
			}

			static float GetTriangleArea( Vec3 v1, Vec3 v2, Vec3 v3 )
			{
				// Half the cross product length, so (0,0,0), (2,0,0), (0,2,0) gives cross (0,0,4)
				// and area 2.
				Vec3 v12 = v2 - v1;
				Vec3 v13 = v3 - v1;
				Vec3 cross = Vec3.Cross( v12, v13 );
				return 0.5f * cross.Length();
			}

			public float GetArea()
			{
				// The value -1 marks the area as not computed, since a real area is never
				// negative. The polygon is fanned from Points[0], so 4 points give triangles
				// (0,1,2) and (0,2,3), and fewer than 3 points give 0.
				if( areaGenerated == -1 )
				{
					areaGenerated = 0;
					for( int n = 1; n < Points.Count - 1; n++ )
					{
						areaGenerated += GetTriangleArea( Points[ 0 ], Points[ n ], Points[ n + 1 ] );
					}
				}

				return areaGenerated;
			}

			public Vec3 GetCenter()
			{
				if( !centerGenerated )
				{
					// Reads Points[0], so it needs at least one point. The result is the middle of
					// the axis-aligned box around the points, not their average: (0,0,0), (4,0,0),
					// (0,2,0) give (2,1,0).
					Bounds bounds = new Bounds( Points[ 0 ] );
					for( int n = 1; n < Points.Count; n++ )
						bounds.Add( Points[ n ] );
					center = bounds.GetCenter();
					centerGenerated = true;
				}

				return center;
			}

			public void Clear()
			{
				// Only the flags are reset; the planes list and clipPlane keep their old values
				// until they are rebuilt or set again.
				Points.Clear();
				pointsGenerated = false;
				areaGenerated = -1;

				centerGenerated = false;

				planesGenerated = false;
			}
		}

		#endregion

		/////////////////////////////////////////

		class PortalFrustumPool
		{
			Stack<PortalFrustum> freeItems = new Stack<PortalFrustum>();
			Stack<PortalFrustum> usedItems = new Stack<PortalFrustum>();

			/// <summary>
			/// Creates a new frustum only when none are free, and every frustum handed out stays in
			/// usedItems until FreeAll.
			/// </summary>
			public PortalFrustum Get()
			{
				if( freeItems.Count == 0 )
					freeItems.Push( new PortalFrustum() );

				PortalFrustum item = freeItems.Pop();
				usedItems.Push( item );
				return item;
			}

			public void FreeAll()
			{
				// Each frustum is cleared before reuse, so references callers still hold then
				// point to emptied objects that later Get calls can return.
				while( usedItems.Count != 0 )
				{
					PortalFrustum item = usedItems.Pop();
					item.Clear();
					freeItems.Push( item );
				}
			}

			public int GetTotalCount()
			{
				// Frustums are never discarded, so this is the number created so far.
				return freeItems.Count + usedItems.Count;
			}
		}
	}
}
