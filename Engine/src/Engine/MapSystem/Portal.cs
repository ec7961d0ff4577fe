/*
 * Portal is a map object whose transform defines a flat quad joining zones for occlusion culling.
 * Each transform change recomputes its four corner points and their plane; outdoor portals also
 * get a second set of corners shifted along local X, with its own plane. Each change also flags
 * the map to resync portals, zones and occluders. UpdateZones then links the portal to the zones
 * whose world boxes contain all its corners, and adds the portal to each linked zone's portal
 * list. Debug and editor rendering colour the portal by whether it is linked, and
 * IsUsedInAnyOcluder tests whether any occluder box encloses it.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.Renderer;
using Engine.Utils;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;

namespace Engine.MapSystem
{
	/// <summary>
	/// 门就是把一个区域(Zone)和另一个区域结合在一起形成一条可走的通道(Path).
	/// </summary>
	/// <remarks>
	/// <para>
	/// For occlusion culling, we have to identify where zones connect. The zones can meet in one of two ways:
	/// 1. They share a face (one zone is in front of the other)
	/// 2. They join at a portal. 
	/// </para>
	/// <para>
	/// For indoor zones, a portal is a doorway.
	/// </para>
	/// </remarks>
	public class Portal : MapObject
    {
        #region Data
        /// <summary>
        /// Amount passed to Box.Expand to enlarge the portal box for editor ray picking and for the
        /// big selection border.
        /// </summary>
        internal const float SelectionBorderOffset = 0.1f;

        [FieldSerialize( "outdoor" )]
        private bool outdoor;

        [FieldSerialize( "active" )]
        private bool active = true;

        private Zone zone1;
		private Zone zone2;

		// 门的四个角的坐标
        private Vec3[] gabaritePoints = new Vec3[ 4 ];
        /// <summary>
        /// Corners shifted 0.11 units along the portal's rotated X axis. They are recomputed only
        /// while outdoor is true, so on indoor portals they keep their previous values.
        /// </summary>
        private Vec3[] gabaritePoints2 = new Vec3[ 4 ];

        /// <summary>
        /// Captured at the end of every OnSetTransform, so CachedBox matches the last transform
        /// without calling GetBox again.
        /// </summary>
        private Box cachedBox;

        internal List<Map.Area> areas = new List<Map.Area>();
        #endregion Data

        #region Constructor
        public Portal()
        {
            VisibilityDistanceCoefficient = VisibilityDistanceCoefficients.Double;
        }
        #endregion Constructor

        #region Properties
        [TypeField]
        private PortalType _type;

        /// <summary>
        /// Gets the type of portal.
        /// </summary>
        public PortalType Type
        {
            get { return _type; }
        }
        #endregion Properties

        #region Events
        protected override void OnPostCreate(bool loaded)
        {
            base.OnPostCreate(loaded);

            // Adds the portal to the map's list and marks portal-zone-occluder links for resync.
            // OnDestroy undoes both before the base destroy runs.
            Map.Instance.portals.Add(this);
			Map.Instance.needSyncPortalsZonesOccluders = true;
        }

        protected override void OnDestroy()
        {
            Map.Instance.portals.Remove(this);
			Map.Instance.needSyncPortalsZonesOccluders = true;
			base.OnDestroy();
        }

        #endregion Events

        internal void OnDebugRender(Camera camera)
        {
			//определить - нужно ли выводить для данного объекта "рамку"
			bool debugDraw;
			//for editor
			if(EntitySystemWorld.Instance.WorldSimulationType == WorldSimulationType.Editor)
				debugDraw = EditorLayer.Visible;
			else
				debugDraw = Map.Instance.DrawZonesPortalsOccluders;


			//debug draw
			if( debugDraw )
            {
                ColorValue color;
                // Green means the portal is linked to at least one zone; yellow means it is
                // unlinked.
                if( IsValid() )
                    color = new ColorValue( 0, 1, 0 );
                else
                    color = new ColorValue( 1, 1, 0 );

                // Depth writes stay off while the overlay is drawn and are restored at the end of
                // the block.
                DebugGeometry.Instance.DepthWrite = false;
                DebugGeometry.Instance.Color = color;
                DebugGeometry.Instance.AddBox( GetBox() );



                // The shared unit quad is built lazily here and in OnSetTransform, whichever runs
                // first.
                if( portalDebugRenderMeshVertices == null )
                {
                    InitStatic_PortalDebugRenderMesh();
                }
                DebugGeometry.Instance.Color = new ColorValue( color.Red, color.Green, color.Blue, .5f );
                // The unit quad is drawn through the portal's transform at half alpha, so it shows
                // the portal surface itself.
                DebugGeometry.Instance.AddVertexIndexBuffer( portalDebugRenderMeshVertices, portalDebugRenderMeshIndices, GetTransform(), false, false );

                if( !IsValid() )
                {
                    DebugGeometry.Instance.Color = new ColorValue( 1, 0, 0 );
                    // Crossed diagonals (corners 0-2 and 1-3) mark a portal that UpdateZones could
                    // not link.
                    DebugGeometry.Instance.AddLine( gabaritePoints[ 0 ], gabaritePoints[ 2 ] );
                    DebugGeometry.Instance.AddLine( gabaritePoints[ 1 ], gabaritePoints[ 3 ] );
                }

                if( outdoor )
                {
                    DebugGeometry.Instance.Color = new ColorValue( 0, 1, 0 );
                    // One-unit arrows along local X show the side toward which the outdoor offset
                    // corners lie.
                    foreach( Vec3 point in gabaritePoints )
                        DebugGeometry.Instance.AddArrow( point, point + Rotation * new Vec3( 1, 0, 0 ) );
                }

                DebugGeometry.Instance.DepthWrite = true;
            }
        }

        static List<Vec3> portalDebugRenderMeshVertices;
        static List<int> portalDebugRenderMeshIndices;
        static void InitStatic_PortalDebugRenderMesh()
        {
            // This is a unit square centred in the local YZ plane at X = 0. With scale (x, 2, 3),
            // the corners land at ±1 along Y and ±1.5 along Z before rotation and translation.
            Vec3[] temp = new Vec3[] { 
                new Vec3( 0, -.5f, -.5f ), 
                new Vec3( 0, -.5f, +.5f ), 
                new Vec3( 0, +.5f, +.5f ), 
                new Vec3( 0, +.5f, -.5f )
            };
            portalDebugRenderMeshVertices = new List<Vec3>( temp );
            // Two triangles, 0-1-2 and 2-3-0, cover the quad.
            portalDebugRenderMeshIndices = new List<int>( new int[] { 0, 1, 2, 2, 3, 0 } );
        }
        protected override void OnSetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
        {
            // The caller's X scale is discarded. Indoor portals become flat (0), and outdoor
            // portals get a thickness of 0.2.
            Vec3 scale = new Vec3( outdoor ? .2f : 0, scl.Y, scl.Z );
            base.OnSetTransform( ref pos, ref rot, ref scale );

            // 更新四个拐角点
            if( portalDebugRenderMeshVertices == null )
            {
                InitStatic_PortalDebugRenderMesh();
            }
            for( int n = 0; n < 4; n++ )
            {
                gabaritePoints[ n ] = GetTransform() * portalDebugRenderMeshVertices[ n ];
            }

            // The portal plane passes through the first three transformed corners.
            plane = Plane.FromPoints( gabaritePoints[ 0 ], gabaritePoints[ 1 ], gabaritePoints[ 2 ] );

            if( outdoor )
            {
                for( int n = 0; n < 4; n++ )
                {
                    gabaritePoints2[ n ] = gabaritePoints[ n ] + Rotation * new Vec3( .11f, 0, 0 );
                }

                outdoorPlane = Plane.FromPoints( gabaritePoints2[ 0 ], gabaritePoints2[ 1 ], gabaritePoints2[ 2 ] );
            }



            // Any move, rotation or resize can change which zones contain the corners.
            Map.Instance.needSyncPortalsZonesOccluders = true;



            cachedBox = GetBox();

            
        }

        protected override void OnCalculateMapBounds( ref Bounds bounds )
        {
            base.OnCalculateMapBounds( ref bounds );

            // The base bounds are replaced by a rotated box around Position with vector Scale *
            // 0.525. For example, scale (0.2, 2, 3) gives (0.105, 1.05, 1.575).
            bounds = new Box( Position, Scale * 1.05f * .5f, Rotation.ToMat3() ).ToBounds();
        }

        internal void UpdateZones()
        {
            Zone z1 = null, z2 = null;
            // Only objects overlapping the portal's map bounds are visited; the callback skips
            // anything that is not a Zone.
            Map.Instance.GetObjects( MapBounds,
                delegate( MapObject r )
                {
                    Zone z = r as Zone;
                    if( z == null )
                        return;

                    Box zoneWAABB = z.worldBox;

                    // A zone qualifies only if its world box holds all four corners.
                    foreach( Vec3 v in gabaritePoints )
                    {
                        if( !zoneWAABB.IsContainsPoint( v ) )
                            return;
                    }

                    if( outdoor )
                    {
                        // An outdoor portal also rejects any zone containing an offset corner. The
                        // accepted zone therefore ends between the corners and their 0.11 shift.
                        foreach( Vec3 v in gabaritePoints2 )
                        {
                            if( zoneWAABB.IsContainsPoint( v ) )
                                return;
                        }
                    }

                    // Only the first two qualifying zones are kept, in whatever order GetObjects
                    // reports them.
                    if( z1 == null )
                        z1 = z;
                    else
                    {
                        if( z2 == null )
                            z2 = z;
                    }
                } );

            // Links are cleared first, so a portal that no longer qualifies ends up unlinked.
            zone1 = null;
            zone2 = null;

            if( !outdoor )
            {
                // Indoor portals need two distinct zones; with fewer, both links stay null and
                // IsValid returns false.
                if( z1 != null && z2 != null && z1 != z2 )
                {
                    zone1 = z1;
                    zone1.portals.Add( this );
                    zone2 = z2;
                    zone2.portals.Add( this );
                }
            }
            else
            {
                // Outdoor portals link a single zone, and zone2 stays null.
                if( z1 != null )
                {
                    zone1 = z1;
                    zone1.portals.Add( this );
                }
            }
        }

        [Browsable( false )]
        public Zone Zone1
        {
            get { return zone1; }
        }

        [Browsable( false )]
        public Zone Zone2
        {
            get { return zone2; }
        }

		//редактор: определение выбраности объекта
		public override bool GetEditorSelectionByRay(MathEx.Ray ray, out Vec3 pos, ref float priority)
		{
			Box b = GetBox();

			// Enlarging the box lets indoor portals, whose X scale is 0, still be hit by a ray.
			b.Expand( SelectionBorderOffset );

            float point1, point2;
			bool result = b.RayIntersection( ray, out point1, out point2 );
			if( result )
			{
                // The nearer of the two intersection distances gives the reported hit point.
                float min = Math.Min( point1, point2 );
				pos = ray.GetPointOnRay( min );
			}
			else
				pos = Vec3.Zero;
			// Portals always report a selection priority of 0.6 when picked by ray.
			priority = .6f;
			return result;
		}

		//редактор: рисование выбраного объекта
		public override void EditorSelectionDebugRender(bool bigBorder)
		{
			Box b = GetBox();

			if( bigBorder )
			{
				b.Expand( SelectionBorderOffset );
			}
            
			DebugGeometry.Instance.AddBox( b );
		}


		[DefaultValue( false ), Description( "A value which indicates what type a portal. Outdoor or indoor." )]
		public bool Outdoor
		{
			get { return outdoor; }
			set
			{
				if( outdoor == value )
					return;
				outdoor = value;

				Map.Instance.needSyncPortalsZonesOccluders = true;


				// аппликация пропертей для обновления границ
				Vec3 savePosition = Position;
				// Reassigning the current position reapplies the transform, so the scale, corners
				// and bounds follow the new outdoor value.
				Position = savePosition;
			}
		}

        public bool IsValid()
        {
            // Only zone1 is checked, so an outdoor portal linked to one zone counts as valid.
            return ( zone1 != null );
        }
        #region Physics

        public Vec3[] GetGabaritePoints()
        {
            // The internal array is returned, so callers see later updates and could change it.
            return gabaritePoints;
        }

        [Browsable( false )]
        internal Plane Plane1
        {
            get { return plane; }
        }

        internal Vec3[] GetGabaritePoints2()
        {
            return gabaritePoints2;
        }

        [Browsable( false )]
        internal Plane Plane2
        {
            get { return outdoorPlane; }
        }

        [Browsable( false )]
        internal Box CachedBox
        {
            get { return cachedBox; }
        }

        #endregion Physics

        internal bool IsUsedInAnyOcluder()
        {
            Helper helper = new Helper();
            helper.portal = this;
            helper.used = false;

            // The helper carries the portal and the result flag through the area callback.
            Map.Instance.GetAreas( MapBounds, helper.CallbackMethod );

            return helper.used;
        }

        private sealed class Helper
        {
            public bool used;
            public Portal portal;
            public void CallbackMethod( Map.Area area )
            {
                if( area.occluders == null )
                    return;

                bool containsPoints;
                // An occluder uses the portal when its world box contains all four corners. The
                // first match stops the scan of that area, though later areas are still visited.
                foreach( Occluder occluder in area.occluders )
                {
                    containsPoints = true;
                    foreach( Vec3 v in portal.GetGabaritePoints() )
                    {
                        if( !occluder.worldBox.IsContainsPoint( v ) )
                        {
                            containsPoints = false;
                            break;
                        }
                    }
                    if( containsPoints )
                    {
                        used = true;
                        return;
                    }
                }
            }
        }

        #region Physics

        Plane plane;
        Plane outdoorPlane;

        #endregion Physics

        /// <summary>
        /// 是否生效
        /// </summary>
        [Browsable(false)]
        [DefaultValue(true)]
        public bool Active
        {
            get { return active; }
            // Unlike Outdoor, changing this value does not flag the map for resync.
            set { active = value; }
        }

    }
}
