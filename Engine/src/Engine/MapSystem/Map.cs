/*
 * Finds the scene nodes and static meshes a camera, sphere or set of planes can see, walking the
 * map's scene graph, and for portal culling the network of zones and portals. Objects stored in
 * several graph nodes are added once per collection, because each is stamped with increaseCounter
 * when taken. The portal pass starts at the zones around the eye and follows portals recursively,
 * clipping a view polygon at each one. It then maps the zones it reached onto scene graph nodes
 * and tests each object against the polygons that reached it. Every per-pass flag, list and pooled
 * polygon is cleared at the end, so the next pass starts empty.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.Renderer;
using Engine.MathEx;
using Engine.Utils;
using Engine.EntitySystem;
using SceneGraphNode = Engine.MapSystem.Map.ROctreeNode;

namespace Engine.MapSystem
{
    /// <summary>
    /// Represents a game map.
    /// </summary>
	public partial class Map : Entity
	{
        const int visibilityRecursionDepthMax = 10;

        //renderer
        Camera renderCamera;

        //visibility
        Frustum visibilityFrustumLocal;
        /// <summary>
        /// Reused corner buffer that Bounds.ToPoints fills in IsBoundsVisible, so the
        /// zone-containment test allocates no new array per object.
        /// </summary>
        Vec3[] tempBoundsPoints;

        /// <summary>
        /// Set by the constructor; a second Map built while this is set reaches Log.Fatal.
        /// </summary>
        static Map instance;

        Bounds mapBounds;

        Vec3 worldTextureCoordinateOffset;

        internal Bounds sceneGraphBounds;
        internal SceneGraphNode sceneGraphRootNode;
        Vec3i sceneGraphGridSize;
        Vec3i sceneGraphGridOffset;
        SceneGraphNode[][][] sceneGraphNodesGrid;
        internal bool sceneGraphNeedUpdate;
        bool initialized;
        bool postCreated;

        [FieldSerialize( "drawStaticPhysics" )]
        bool drawStaticPhysics;
        [FieldSerialize( "drawDynamicPhysics" )]
        bool drawDynamicPhysics;
        [FieldSerialize( "drawNodes" )]
        bool drawNodes;
        [FieldSerialize( "drawRegions" )]
        bool drawRegions;
        [FieldSerialize( "drawMapObjectBounds" )]
        bool drawMapObjectBounds;
        [FieldSerialize( "drawSceneNodeBounds" )]
        bool drawSceneNodeBounds;
        [FieldSerialize( "drawStaticMeshObjectBounds" )]
        bool drawStaticMeshObjectBounds;
        [FieldSerialize( "drawZonesPortalsOccluders" )]
        bool drawZonesPortalsOccluders;
        [FieldSerialize( "drawLights" )]
        bool drawLights;
        [FieldSerialize( "drawWireframe" )]
        bool drawWireframe;
        [FieldSerialize( "drawGameSpecificDebugGeometry" )]
        bool drawGameSpecificDebugGeometry;

        float gameTime;
        bool simulationEnabled;

        [FieldSerialize( "frustumTest" )]
        bool frustumTest;

        bool editorMode;
        bool loadingMap;

        [FieldSerialize( "logicSystemManager" )]
        LogicSystemManager logicSystemManager;

        int statisticSceneNodesCount;
        int statisticStaticMeshObjectsCount;
        int statisticShadowSceneNodesCount;
        int statisticShadowStaticMeshObjectsCount;
        int statisticSceneGraphNodesCount;
        int statisticShadowSceneGraphNodesCount;
        bool statisticEnabled;
        int statisticFramesCount;
        int statisticPortalsCount;
        int statisticVisibleZonesCount;

        static PerfomanceCounter.TimeCounter sceneManagementTimeCounter =
            new PerfomanceCounter.TimeCounter( "<unreadable>", true, new ColorValue( 0, 0, 1 ), 0.1f );

        Rect viewportRect;

        [TypeField]
        MapType _type;

        ObjectToNodesDelegate objectToNodesHandler1;
        ObjectToNodesDelegate objectToNodesHandler2;

        /// <summary>
        /// Static lists, so they are shared by every Map rather than held per instance.
        /// </summary>
        static List<StaticItem1> staticItems1 = new List<StaticItem1>();
        static List<StaticItem2> staticItems2 = new List<StaticItem2>();
        static List<StaticItem3> staticItems3 = new List<StaticItem3>();

        RenderDelegate render;
        Camera currentRenderCamera;

        /// <summary>
        /// Stamp compared with each object's _GetSceneObjectsCounter: an object whose counter
        /// already equals it was taken in the current collection and is skipped, so an object
        /// listed in several graph nodes is added once.
        /// </summary>
        int increaseCounter = 1;

        /// <summary>
        /// Zones reached by the portal pass; each is flagged with visibilityAdded so it is listed
        /// once, and the list is emptied at the end of GetObjectsForFrustumByPortals.
        /// </summary>
        List<Zone> visibleZones = new List<Zone>();
        List<SceneGraphNode> visibleSceneGraphNodes = new List<SceneGraphNode>();
        List<Zone> markedZones = new List<Zone>();
        List<Occluder> markedOccluders = new List<Occluder>();
        /// <summary>
        /// Chain of portals being followed by the current recursion; a portal already in it is not
        /// entered again, which stops endless loops between zones.
        /// </summary>
        List<Portal> portalStack = new List<Portal>();
        List<OutdoorItem> outdoorItems = new List<OutdoorItem>();
        /// <summary>
        /// Supplies every PortalContainer made during a portal pass; ReleaseAll at the end of the
        /// pass frees them all, so a container must not be kept past that call.
        /// </summary>
        PortalContainerPool portalContainerPool = new PortalContainerPool();
        List<string> debugTextLines = new List<string>();
        List<PortalContainer> tempPortalContainers1 = new List<PortalContainer>();
        List<PortalContainer> tempPortalContainers2 = new List<PortalContainer>();
        List<PortalContainer> tempPortalContainers3 = new List<PortalContainer>();

        [FieldSerialize( "ambientLight" )]
        ColorValue ambientLight = new ColorValue( 0.2f, 0.2f, 0.2f );

        [FieldSerialize( "nodeSize" )]
        Vec3 nodeSize = new Vec3( 50, 50, 50 );

        [FieldSerialize( "nodeBoundsIndents" )]
        Vec3 nodeBoundsIndents = new Vec3( 100, 100, 100 );

        [FieldSerialize( "soundDistanceFactor" )]
        float soundDistanceFactor = 10;

        List<StaticMeshObject> staticMeshObjects = new List<StaticMeshObject>( 256 );

        internal List<Zone> zones = new List<Zone>();
        internal List<Portal> portals = new List<Portal>();
        internal List<Occluder> occluders = new List<Occluder>();

        int uinCounter = 1;

        [FieldSerialize( "editorCameraPosition" )]
        Vec3 editorCameraPosition = new Vec3( 10, 0, 10 );

        [FieldSerialize( "editorCameraDirection" )]
        SphereDir editorCameraDirection = new SphereDir( 1.5707964f, -0.7853982f );

        string virtualFileName = "";
        string virtualFileDirectory = "";

        [FieldSerialize( "drawStaticGeometry" )]
        bool drawStaticGeometry = true;

        [FieldSerialize( "drawModels" )]
        bool drawModels = true;

        [FieldSerialize( "drawEffects" )]
        bool drawEffects = true;

        [FieldSerialize( "drawGui" )]
        bool drawGui = true;

        [FieldSerialize( "shadowTechnique" )]
        ShadowTechniques shadowTechnique = ShadowTechniques.ShadowmapMedium;

        [FieldSerialize( "shadowColor" )]
        ColorValue shadowColor = new ColorValue( 0.6f, 0.6f, 0.6f, 0.6f );

        [FieldSerialize( "shadowFarDistance" )]
        float shadowFarDistance = 30;

        [FieldSerialize( "shadowTextureSize" )]
        int shadowTextureSize = 1024;

        [FieldSerialize( "shadowTextureCount" )]
        int shadowTextureCount = 2;

        bool shadowsEnabled = true;
        bool shadowsAllowed = true;

        /// <summary>
        /// DefaultValue matches the initializer, so tools that read DefaultValueAttribute treat
        /// zero as this field's default.
        /// </summary>
        [FieldSerialize( "fov" )]
        [DefaultValue( 0f )]
        Degree fov = new Degree( 0 );

        /// <summary>
        /// Same here: the "0 0" string is converted to a Range of 0 and 0, equal to the
        /// initializer.
        /// </summary>
        [FieldSerialize( "nearFarClipDistance" )]
        [DefaultValue( typeof( Range ), "0 0" )]
        Range nearFarClipDistance = new Range( 0, 0 );

        List<DataItem1> dataItems1 = new List<DataItem1>();
        List<DataItem2> dataItems2 = new List<DataItem2>();
        List<DataItem3> dataItems3 = new List<DataItem3>();
        List<DataItem4> dataItems4 = new List<DataItem4>();
        List<DataItem5> dataItems5 = new List<DataItem5>();

        EditorLayer rootEditorLayer = new EditorLayer( null );

        /// <summary>
        /// Scratch lists with room for 128 items up front, to limit growth while collecting.
        /// </summary>
        List<SceneNode> tempSceneNodes = new List<SceneNode>( 128 );
        List<StaticMeshObject> tempStaticMeshObjects = new List<StaticMeshObject>( 128 );

        public Map()
        {
            // Only one Map may exist at a time; the constructor registers itself as the static
            // instance.
            if( instance != null )
                Log.Fatal( "<unreadable>" );
            instance = this;
        }

        /// <summary>
        /// Sets the stamp to 1 and every counter to 0, so after this no object matches the stamp
        /// and any collection may take all of them again.
        /// </summary>
        void ResetGetSceneObjectsCounters()
        {
            increaseCounter = 1;
            foreach( SceneNode sceneNode in SceneManager.Instance.SceneNodes )
                sceneNode._GetSceneObjectsCounter = 0;
            foreach( StaticMeshObject staticMeshObject in staticMeshObjects )
                staticMeshObject._GetSceneObjectsCounter = 0;
        }

        /// <summary>
        /// Collects from every graph node the convex visit reaches with an empty plane array; there
        /// is no castShadows filter, and static meshes are taken only when DrawStaticGeometry is
        /// on. Returns the number of graph nodes visited.
        /// </summary>
        int GetObjectsForFrustum( List<SceneNode> sceneNodes, List<StaticMeshObject> sceneStaticMeshObjects )
        {
            int result = 0;

            sceneGraphRootNode.VisitInsideConvex( new Plane[ 0 ], false, delegate( SceneGraphNode node )
            {
                result++;

                if( DrawStaticGeometry )
                {
                    foreach( StaticMeshObject staticMeshObject in node.StaticMeshes )
                    {
                        // Already taken in this collection through another graph node.
                        if( staticMeshObject._GetSceneObjectsCounter != increaseCounter )
                        {
                            staticMeshObject._GetSceneObjectsCounter = increaseCounter;
                            sceneStaticMeshObjects.Add( staticMeshObject );
                        }
                    }
                }

                foreach( SceneNode sceneNode in node.SceneNodes )
                {
                    // Scene nodes need both an unmatched stamp and Visible; hidden ones are
                    // skipped and keep their stamp.
                    if( sceneNode._GetSceneObjectsCounter != increaseCounter && sceneNode.Visible )
                    {
                        sceneNode._GetSceneObjectsCounter = increaseCounter;
                        sceneNodes.Add( sceneNode );
                    }
                }
            } );

            return result;
        }

        /// <summary>
        /// Reads the frustum from visibilityFrustumLocal, so the caller must set that field first.
        /// With castShadows true only static meshes that cast shadows are taken; scene nodes are
        /// filtered by Visible alone. Returns the number of graph nodes visited.
        /// </summary>
        int GetObjectsForFrustum( bool castShadows, List<SceneNode> sceneNodes,
            List<StaticMeshObject> sceneStaticMeshObjects )
        {
            int result = 0;

            sceneGraphRootNode.VisitInsideFrustum( ref visibilityFrustumLocal, true,
                delegate( SceneGraphNode node, bool fullyInside )
            {
                result++;

                if( DrawStaticGeometry )
                {
                    foreach( StaticMeshObject staticMeshObject in node.StaticMeshes )
                    {
                        if( staticMeshObject._GetSceneObjectsCounter != increaseCounter )
                        {
                            // A mesh rejected here keeps its old counter, so a later call with the
                            // same stamp may still take it.
                            if( !castShadows || staticMeshObject.CastShadows )
                            {
                                staticMeshObject._GetSceneObjectsCounter = increaseCounter;
                                sceneStaticMeshObjects.Add( staticMeshObject );
                            }
                        }
                    }
                }

                foreach( SceneNode sceneNode in node.SceneNodes )
                {
                    if( sceneNode._GetSceneObjectsCounter != increaseCounter && sceneNode.Visible )
                    {
                        sceneNode._GetSceneObjectsCounter = increaseCounter;
                        sceneNodes.Add( sceneNode );
                    }
                }
            } );

            return result;
        }

        /// <summary>
        /// Nodes are found by the sphere's bounding box, not the sphere, and objects are not tested
        /// against the sphere here, so objects near the box corners outside the sphere may be
        /// included.
        /// </summary>
        int GetObjectsForSphere( Sphere sphere, bool castShadows, List<SceneNode> sceneNodes,
            List<StaticMeshObject> sceneStaticMeshObjects )
        {
            int result = 0;

            GetNodesByBounds( sphere.ToBounds(), delegate( SceneGraphNode node )
            {
                result++;

                if( DrawStaticGeometry )
                {
                    foreach( StaticMeshObject staticMeshObject in node.StaticMeshes )
                    {
                        if( staticMeshObject._GetSceneObjectsCounter != increaseCounter )
                        {
                            if( !castShadows || staticMeshObject.CastShadows )
                            {
                                staticMeshObject._GetSceneObjectsCounter = increaseCounter;
                                sceneStaticMeshObjects.Add( staticMeshObject );
                            }
                        }
                    }
                }

                foreach( SceneNode sceneNode in node.SceneNodes )
                {
                    if( sceneNode._GetSceneObjectsCounter != increaseCounter && sceneNode.Visible )
                    {
                        sceneNode._GetSceneObjectsCounter = increaseCounter;
                        sceneNodes.Add( sceneNode );
                    }
                }
            } );

            return result;
        }

        /// <summary>
        /// Same collection as the frustum overload, but the visit is bounded by the given convex
        /// planes.
        /// </summary>
        int GetObjectsForPlanes( Plane[] planes, bool castShadows, List<SceneNode> sceneNodes,
            List<StaticMeshObject> sceneStaticMeshObjects )
        {
            int result = 0;

            sceneGraphRootNode.VisitInsideConvex( planes, true, delegate( SceneGraphNode node )
            {
                result++;

                if( DrawStaticGeometry )
                {
                    foreach( StaticMeshObject staticMeshObject in node.StaticMeshes )
                    {
                        if( staticMeshObject._GetSceneObjectsCounter != increaseCounter )
                        {
                            if( !castShadows || staticMeshObject.CastShadows )
                            {
                                staticMeshObject._GetSceneObjectsCounter = increaseCounter;
                                sceneStaticMeshObjects.Add( staticMeshObject );
                            }
                        }
                    }
                }

                foreach( SceneNode sceneNode in node.SceneNodes )
                {
                    if( sceneNode._GetSceneObjectsCounter != increaseCounter && sceneNode.Visible )
                    {
                        sceneNode._GetSceneObjectsCounter = increaseCounter;
                        sceneNodes.Add( sceneNode );
                    }
                }
            } );

            return result;
        }

        /// <summary>
        /// A bounds is culled when it lies wholly on the negative side of any one container plane;
        /// a bounds crossing a plane is kept, so the test can keep objects that are not visible but
        /// never drops one that passes all planes.
        /// </summary>
        bool IsCulledByPortalContainer( PortalContainer portalContainer, Bounds bounds )
        {
            // The planes are built using visibilityFrustumLocal, so this test is only meaningful
            // after that field is set.
            foreach( Plane plane in portalContainer.GetPlanes( ref visibilityFrustumLocal ) )
            {
                if( bounds.GetPlaneSide( plane ) == Plane.Side.Negative )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same test for an oriented box, used for occluder and portal boxes.
        /// </summary>
        bool IsCulledByPortalContainer( PortalContainer portalContainer, Box box )
        {
            foreach( Plane plane in portalContainer.GetPlanes( ref visibilityFrustumLocal ) )
            {
                if( box.GetPlaneSide( plane ) == Plane.Side.Negative )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clips a convex polygon against one plane and keeps the part where the distance is at
        /// least 0, the inside of the eye's edge planes. A vertex on the plane is kept, and each
        /// crossing edge adds its intersection point.
        /// </summary>
        PortalContainer PortalContainerMakeSplit( PortalContainer portalContainer, Plane plane )
        {
            // The source polygon is only read; the clipped copy comes from the pool, so the input
            // stays valid for other portals.
            List<Vec3> winding = portalContainer.points;
            PortalContainer result = portalContainerPool.Get();

            //clip input convex polygon
            for( int j = 0; j < winding.Count; j++ )
            {
                Vec3 p1 = winding[ j ];
                // The modulo wraps the last vertex back to the first, closing the polygon.
                Vec3 p2 = winding[ ( j + 1 ) % winding.Count ];

                if( plane.GetDistance( p1 ) >= 0.0f )
                    result.points.Add( p1 );

                float distance;
                // The returned value is used as a parameter along p1 to p2: 0 gives p1, 1 gives
                // p2. With p1 at distance -1 and p2 at 3, a value of 0.25 yields p1*0.75 +
                // p2*0.25, the point on the plane.
                if( plane.LineIntersection( p1, p2, out distance ) )
                    result.points.Add( p1 * ( 1.0f - distance ) + p2 * distance );
            }

            // Fewer than three points leave no area, so the polygon is fully clipped and null is
            // returned; the pooled container is still freed later by ReleaseAll.
            if( result.points.Count >= 3 )
                return result;

            return null;
        }

        /// <summary>
        /// Cuts the view polygon down to the part seen through a four-point portal by clipping it
        /// with the four planes through the eye and each portal edge. Returns null as soon as one
        /// clip leaves nothing.
        /// </summary>
        PortalContainer PortalContainerClipByPortal( PortalContainer portalContainer, Plane portalPlane,
            Vec3[] portalPoints )
        {
            PortalContainer result = portalContainer;

            // The edge order of each plane is reversed with the eye's side of the portal plane, so
            // each plane's kept side stays turned the same way whichever side the eye is on.
            if( portalPlane.GetSide( visibilityFrustumLocal.Origin ) == Plane.Side.Negative )
            {
                for( int n = 0; n < 4; n++ )
                {
                    Plane plane = Plane.FromPoints( visibilityFrustumLocal.Origin, portalPoints[ n ],
                        portalPoints[ ( n + 1 ) % 4 ] );
                    result = PortalContainerMakeSplit( result, plane );
                    if( result == null )
                        return null;
                }
            }
            else
            {
                for( int n = 0; n < 4; n++ )
                {
                    Plane plane = Plane.FromPoints( visibilityFrustumLocal.Origin, portalPoints[ ( n + 1 ) % 4 ],
                        portalPoints[ n ] );
                    result = PortalContainerMakeSplit( result, plane );
                    if( result == null )
                        return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Draws the polygon as a triangle fan around point 0.
        /// </summary>
        void DrawPortalContainer( PortalContainer container, ColorValue color )
        {
            List<int> indices = new List<int>( container.points.Count * 3 );
            for( int n = 0; n < container.points.Count - 1; n++ )
            {
                indices.Add( 0 );
                indices.Add( n );
                indices.Add( n + 1 );
            }

            // Depth testing is turned off so the polygon shows through geometry, then set back to
            // true; it is not restored to an earlier value.
            DebugGeometry.Instance.DepthTest = false;
            DebugGeometry.Instance.Color = color;
            DebugGeometry.Instance.AddVertexIndexBuffer( container.points, indices, Mat4.Identity, true, false );
            DebugGeometry.Instance.DepthTest = true;
        }

        void DrawPortalContainerOutline( PortalContainer container, ColorValue color )
        {
            DebugGeometry.Instance.DepthTest = false;
            DebugGeometry.Instance.Color = color;

            for( int n = 0; n < container.points.Count; n++ )
            {
                // The modulo joins the last point back to the first, closing the outline.
                DebugGeometry.Instance.AddLine( container.points[ n ], container.points[ ( n + 1 ) % container.points.Count ] );
            }
            DebugGeometry.Instance.DepthTest = true;
        }

        /// <summary>
        /// Portal-based collection for the frustum in visibilityFrustumLocal. Returns the number of
        /// visible graph nodes after cleanup has reset all pass state.
        /// </summary>
        int GetObjectsForFrustumByPortals( bool castShadows, List<SceneNode> sceneNodes,
            List<StaticMeshObject> sceneStaticMeshObjects )
        {
            Vec3[] frustumVertices = null;
            // ToPoints fills the array given as null; points 4 to 7 are the corners the near plane
            // and the starting view polygon are built from.
            visibilityFrustumLocal.ToPoints( ref frustumVertices );
            Plane nearPlane = Plane.FromPoints( frustumVertices[ 4 ], frustumVertices[ 5 ], frustumVertices[ 6 ] );

            PortalContainer viewContainer = portalContainerPool.Get();
            for( int n = 4; n < 8; n++ )
                viewContainer.points.Add( frustumVertices[ n ] );

            List<Zone> objs = new List<Zone>();
            // Zones found at the single point of the eye position are where the walk through
            // portals begins.
            GetObjects( new Bounds( visibilityFrustumLocal.Origin ), delegate( MapObject obj )
            {
                Zone zone = obj as Zone;
                if( zone != null )
                    objs.Add( zone );
            } );

            foreach( Zone zone in objs )
                GetObjectsForFrustum_Zone( zone, null, viewContainer );

            // When no zone was reached, the eye is treated as outdoors and the outdoor pass uses
            // the full view polygon.
            if( visibleZones.Count == 0 )
            {
                //no zones around frustum
                GetObjectsForFrustum_Outdoor( viewContainer, null );
            }

            if( outdoorItems.Count != 0 )
                GetObjectsForFrustum_OutdoorItems();

            UpdateVisibleSceneGraphNodes();

            int result = CollectVisibleObjects( nearPlane, castShadows, sceneNodes, sceneStaticMeshObjects );

            //clear temporary data
            foreach( Zone zone in visibleZones )
            {
                zone.visibilityAdded = false;
                zone.visibilityPortalContainers.Clear();
            }
            visibleZones.Clear();

            foreach( Zone zone in markedZones )
                zone.visibilityMarked = false;
            markedZones.Clear();

            foreach( Occluder occluder in markedOccluders )
                occluder.visibilityMarked = false;
            markedOccluders.Clear();

            foreach( SceneGraphNode node in visibleSceneGraphNodes )
            {
                node.visibilityAdded = false;
                node.visibilityFull = false;
                if( node.visibilityZoneItems != null )
                    node.visibilityZoneItems.Clear();
                if( node.visibilityOutdoorItems != null )
                    node.visibilityOutdoorItems.Clear();
            }
            visibleSceneGraphNodes.Clear();

            // Frees every container made in this pass; the zone and node lists that held them were
            // cleared above.
            portalContainerPool.ReleaseAll();
            outdoorItems.Clear();

            // Trace.Assert is compiled in because TRACE is defined at the top of the file; each
            // push onto portalStack is matched by a pop, so the stack must be empty here.
            System.Diagnostics.Trace.Assert( portalStack.Count == 0 );

            // Pending debug text is drawn centred near the top of the screen, one line per font
            // height, then cleared.
            if( debugTextLines.Count != 0 )
            {
                GuiRenderer renderer = EngineApp.Instance.ScreenGuiRenderer;
                renderer.AddTextLines( debugTextLines.ToArray(), new Vec2( 0.5f, 0.1f ),
                    new Vec2( 0, renderer.DefaultFont.Height ), HorizontalAlign.Center, VerticalAlign.Top,
                    new ColorValue( 1, 1, 1 ) );
                debugTextLines.Clear();
            }

            return result;
        }

        /// <summary>
        /// Visits a zone through one view polygon, then recurses into the zones or outdoor space
        /// seen through its portals. mapPortal is the portal it was entered by, or null for a
        /// starting zone.
        /// </summary>
        void GetObjectsForFrustum_Zone( Zone zone, Portal mapPortal, PortalContainer mapPortalContainer )
        {
            // Portal statistics count only passes for the default camera and only zones entered
            // through a portal.
            if( mapPortal != null && renderCamera == RendererWorld.Instance.DefaultCamera )
                statisticPortalsCount++;

            // A zone is listed once, but each polygon that reaches it is kept, so a zone seen
            // through two portals holds two containers.
            if( !zone.visibilityAdded )
            {
                visibleZones.Add( zone );
                zone.visibilityAdded = true;
            }
            zone.visibilityPortalContainers.Add( mapPortalContainer );

            //occluders
            List<PortalContainer> occluderContainers = null;
            foreach( SceneGraphNode node in zone.sceneGraphNodes )
            {
                if( node.Occluders != null )
                {
                    foreach( Occluder occluder in node.Occluders )
                    {
                        // Only active occluders that survive the incoming polygon and overlap this
                        // zone's box are turned into occluding polygons.
                        if( occluder.Active && !IsCulledByPortalContainer( mapPortalContainer, occluder.worldBox ) )
                        {
                            if( zone.worldBox.IsIntersectsBox( occluder.worldBox ) )
                            {
                                if( occluderContainers == null )
                                    occluderContainers = new List<PortalContainer>();
                                AddOccluderPortalContainers( occluder.worldBox, occluderContainers );
                            }
                        }
                    }
                }
            }

            // With frustumTest on, occluder polygons are drawn in translucent red with yellow
            // outlines.
            if( occluderContainers != null && frustumTest )
            {
                foreach( PortalContainer container in occluderContainers )
                {
                    DrawPortalContainer( container, new ColorValue( 1, 0, 0, 0.5f ) );
                    DrawPortalContainerOutline( container, new ColorValue( 1, 1, 0 ) );
                }
            }

            //find portal neighbours
            foreach( Portal portal in zone.portals )
            {
                // Skips the portal just come through, portals already on the stack, inactive or
                // invalid ones and those outside the incoming polygon.
                if( mapPortal != portal && portal.IsValid() && portal.Active && !portalStack.Contains( portal ) &&
                    !IsCulledByPortalContainer( mapPortalContainer, portal.CachedBox ) )
                {
                    Plane plane;
                    Vec3[] portalPoints;
                    // Indoor portals use Plane1 and their gabarite points; outdoor portals use
                    // Plane2 and the second point set.
                    if( !portal.Outdoor )
                    {
                        plane = portal.Plane1;
                        portalPoints = portal.GetGabaritePoints();
                    }
                    else
                    {
                        plane = portal.Plane2;
                        portalPoints = portal.GetGabaritePoints2();
                    }

                    PortalContainer clippedContainer = PortalContainerClipByPortal( mapPortalContainer, plane, portalPoints );
                    if( clippedContainer != null )
                    {
                        // Pushed before recursion and popped afterwards whether or not the portal
                        // was followed, keeping the stack balanced.
                        portalStack.Add( portal );

                        // An outdoor portal is followed only when the eye is on its positive side, the
                        // side of its zone. Indoor portals are followed from either side.
                        if( !portal.Outdoor || plane.GetSide( visibilityFrustumLocal.Origin ) == Plane.Side.Positive )
                        {
                            // A portal box hidden by this zone's occluders is not followed.
                            if( occluderContainers == null || IsBoxNotOccluded( occluderContainers, portal.CachedBox ) )
                            {
                                if( frustumTest )
                                    DrawPortalContainer( clippedContainer, new ColorValue( 0, 0, 1, 0.5f ) );

                                if( !portal.Outdoor )
                                {
                                    // An indoor portal joins two zones, so the recursion continues
                                    // into whichever one is not the current zone.
                                    Zone otherZone = portal.Zone1 == zone ? portal.Zone2 : portal.Zone1;
                                    GetObjectsForFrustum_Zone( otherZone, portal, clippedContainer );
                                }
                                else
                                    GetObjectsForFrustum_Outdoor( clippedContainer, portal );
                            }
                        }

                        portalStack.RemoveAt( portalStack.Count - 1 );
                    }
                }
            }
        }

        /// <summary>
        /// For each visible zone, each of its graph nodes and each polygon that reached the zone,
        /// records the zone and polygon on the node when the node's bounds are not culled by that
        /// polygon. A node is listed once but may hold several zone items.
        /// </summary>
        void UpdateVisibleSceneGraphNodes()
        {
            if( renderCamera == RendererWorld.Instance.DefaultCamera )
                statisticVisibleZonesCount = visibleZones.Count;

            foreach( Zone zone in visibleZones )
            {
                foreach( SceneGraphNode node in zone.sceneGraphNodes )
                {
                    foreach( PortalContainer container in zone.visibilityPortalContainers )
                    {
                        if( !IsCulledByPortalContainer( container, node.WorldBounds ) )
                        {
                            if( !node.visibilityAdded )
                            {
                                visibleSceneGraphNodes.Add( node );
                                node.visibilityAdded = true;
                            }
                            if( node.visibilityZoneItems == null )
                                node.visibilityZoneItems = new List<SceneGraphNode.ZoneItem>();
                            node.visibilityZoneItems.Add( new SceneGraphNode.ZoneItem( zone, container ) );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An object is visible through a zone item when it overlaps that zone's box and is not
        /// culled by that item's polygon. Otherwise outdoor items are tried, which first require
        /// the node to be fully visible or the frustum to touch the bounds.
        /// </summary>
        bool IsBoundsVisible( SceneGraphNode node, Bounds bounds )
        {
            if( node.visibilityZoneItems != null )
            {
                foreach( SceneGraphNode.ZoneItem item in node.visibilityZoneItems )
                {
                    Box zoneBox = item.zone.worldBox;
                    if( zoneBox.IsIntersectsBounds( bounds ) && !IsCulledByPortalContainer( item.portalContainer, bounds ) )
                        return true;
                }
            }

            if( node.visibilityOutdoorItems != null && node.visibilityOutdoorItems.Count != 0 )
            {
                if( node.visibilityFull || visibilityFrustumLocal.IsIntersectsFast( bounds ) )
                {
                    // An object whose eight corners all lie inside one zone box in the zones list
                    // is hidden from outdoors and rejected.
                    if( node.Zones != null )
                    {
                        //objects fully inside a zone are not visible from outdoor
                        foreach( Zone zone in zones )
                        {
                            bool inside = true;
                            bounds.ToPoints( ref tempBoundsPoints );
                            foreach( Vec3 point in tempBoundsPoints )
                            {
                                if( !zone.worldBox.IsContainsPoint( point ) )
                                {
                                    inside = false;
                                    break;
                                }
                            }
                            if( inside )
                                return false;
                        }
                    }

                    // A fully visible node needs no polygon test.
                    if( node.visibilityFull )
                        return true;

                    foreach( OutdoorItem item in node.visibilityOutdoorItems )
                    {
                        // Otherwise one outdoor item that is fully visible, or whose polygon does
                        // not cull the bounds, is enough.
                        if( item.fullVisible || !IsCulledByPortalContainer( item.portalContainer, bounds ) )
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes objects only from nodes the portal pass marked, testing each against that node's
        /// zone and outdoor items. Returns the number of those nodes.
        /// </summary>
        int CollectVisibleObjects( Plane nearPlane, bool castShadows, List<SceneNode> sceneNodes,
            List<StaticMeshObject> sceneStaticMeshObjects )
        {
            int result = 0;

            foreach( SceneGraphNode node in visibleSceneGraphNodes )
            {
                result++;

                if( DrawStaticGeometry )
                {
                    foreach( StaticMeshObject staticMeshObject in node.StaticMeshes )
                    {
                        if( staticMeshObject._GetSceneObjectsCounter != increaseCounter )
                        {
                            if( !castShadows || staticMeshObject.CastShadows )
                            {
                                // The stamp is set only after the visibility test passes, so a
                                // mesh rejected through one node may still be taken through
                                // another node that sees it.
                                if( IsBoundsVisible( node, staticMeshObject.Bounds ) )
                                {
                                    staticMeshObject._GetSceneObjectsCounter = increaseCounter;
                                    sceneStaticMeshObjects.Add( staticMeshObject );
                                }
                            }
                        }
                    }
                }

                foreach( SceneNode sceneNode in node.SceneNodes )
                {
                    // Scene nodes are tested by their world bounds against the same node's items.
                    if( sceneNode._GetSceneObjectsCounter != increaseCounter && sceneNode.Visible &&
                        IsBoundsVisible( node, sceneNode.GetWorldBounds() ) )
                    {
                        sceneNode._GetSceneObjectsCounter = increaseCounter;
                        sceneNodes.Add( sceneNode );
                    }
                }
            }

            return result;
        }
    }
}
