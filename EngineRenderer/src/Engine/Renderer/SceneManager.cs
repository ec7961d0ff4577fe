/*
 * Wraps a native scene manager reached through an unmanaged pointer and keeps managed registries
 * of its scene nodes, movable objects and particle systems, each stored as a dictionary whose keys
 * are its members. The constructor makes the newest instance the static Instance and reads the
 * native shadow texture count. Scene node changes are collected in three lists that
 * ClearLastUpdatedSceneNodes empties. Sky, shadow and lighting settings are cached in fields, and
 * UpdateSkies reapplies the stored sky settings. Dispose and the private destructor routine both
 * release the native object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Manages the scene nodes and movable objects of the scene and their visibility.
	/// </summary>
	public partial class SceneManager : IDisposable
	{
		/// <summary>
		/// Every constructor call overwrites this, so Instance refers to the most recently created
		/// manager.
		/// </summary>
		internal static SceneManager instance;

		//scene graph events delegate variables
		internal _UpdateSceneGraphDelegate _updateSceneGraph;
		internal _FindVisibleObjectsDelegate _findVisibleObjects;

		/// <summary>
		/// This is the native scene manager, and it is cast to Ogre.SceneManager* when native
		/// functions are called.
		/// </summary>
		internal unsafe MyOgreSceneManager* realObject;
		internal unsafe Ogre.Light* textureCasterCurrentLight;
		internal unsafe Ogre.Camera* textureCasterCurrentCamera;

		/// <summary>
		/// These are per-update change lists; ClearLastUpdatedSceneNodes empties all three and
		/// resets the transform flag of the nodes in the third.
		/// </summary>
		internal List<SceneNode> lastCreatedSceneNodes;
		internal List<SceneNode> lastDestroyedSceneNodes;
		internal List<SceneNode> lastTransformChangedSceneNodes;

		internal uint ogreObjectNameCounter;
		internal uint ogreObjectNameCounter2;

		internal RenderQueue renderQueue;

		/// <summary>
		/// Each key maps to itself, so these dictionaries act as sets with constant-time
		/// membership; the properties below expose only their Keys views.
		/// </summary>
		internal readonly Dictionary<SceneNode, SceneNode> sceneNodes = new Dictionary<SceneNode, SceneNode>();
		internal readonly Dictionary<MovableObject, MovableObject> movableObjects =
			new Dictionary<MovableObject, MovableObject>();

		//particle systems
		internal readonly Dictionary<ParticleSystem, ParticleSystem> particleSystems =
			new Dictionary<ParticleSystem, ParticleSystem>();
		/// <summary>
		/// Holds the time of the last particle bounds pass, compared with RendererWorld
		/// lastRenderTime in UpdateParticleSystemsBounds; it starts at zero.
		/// </summary>
		internal float lastUpdateParticleSystemsBoundsTime;

		//render objects passes
		internal readonly List<RenderQueueListener> renderQueueListenersForOnceRenderFrame = new List<RenderQueueListener>();
		internal readonly Dictionary<IntPtr, Pass> renderObjectPasses = new Dictionary<IntPtr, Pass>();
		internal unsafe Ogre.Pass* currentRenderOgrePass;

		//visibility
		internal bool drawModels = true;
		internal bool drawEffects = true;

		//no scene management culling
		internal readonly Dictionary<SceneNode, int> noSceneManagementCullingSceneNodes =
			new Dictionary<SceneNode, int>();
		internal readonly Dictionary<StaticMeshObject, int> noSceneManagementCullingStaticMeshObjects =
			new Dictionary<StaticMeshObject, int>();

		//skies
		internal bool skyBoxInitEnabled;
		internal string skyBoxInitMaterialName;
		internal ColorValue skyBoxInitColorScale;
		/// <summary>
		/// GetSkyBoxTextureName returns these defaults until they change: an empty name and a unit
		/// color scale.
		/// </summary>
		internal string skyBoxTextureName = "";
		internal ColorValue skyBoxColorScale = new ColorValue( 1, 1, 1 );

		/// <summary>
		/// Stores the sky dome request; UpdateSkies passes all seven values to _SetSkyDome in this
		/// order.
		/// </summary>
		internal bool skyDomeInitEnabled;
		internal string skyDomeInitMaterialName;
		internal float skyDomeInitCurvature;
		internal float skyDomeInitTiling;
		internal int skyDomeInitXSegments;
		internal int skyDomeInitYSegments;
		internal int skyDomeInitYSegmentsKeep;
		internal ColorValue skyDomeInitColorScale;

		//shadows
		internal ShadowTechniques shadowTechnique = ShadowTechniques.None;
		internal ShadowTextureCameraSetups shadowTextureCameraSetup = ShadowTextureCameraSetups.Uniform;
		internal float shadowDirLightTextureOffset = 0.6f;
		internal string shadowTextureDefaultCasterMaterialName = "";
		internal PixelFormat shadowTexturePixelFormat;
		internal int shadowTextureSize = 512;
		internal int shadowTextureCount;

		//lighting
		internal bool enableDynamicLighting = true;

		//

		internal unsafe SceneManager( MyOgreSceneManager* realObject )
		{
			instance = this;

			lastCreatedSceneNodes = new List<SceneNode>();
			lastDestroyedSceneNodes = new List<SceneNode>();
			lastTransformChangedSceneNodes = new List<SceneNode>();

			this.realObject = realObject;

			ogreObjectNameCounter = 0;
			ogreObjectNameCounter2 = 0;

			// The wrapper pointer is cast to the base native type to query the shadow texture
			// count.
			shadowTextureCount = OgreSceneManager_getShadowTextureCount( (Ogre.SceneManager*)realObject );
		}

		public static SceneManager Instance
		{
			get { return instance; }
		}

		public string GetSkyBoxTextureName( out ColorValue colorScale )
		{
			colorScale = skyBoxColorScale;
			return skyBoxTextureName;
		}

		public unsafe ColorValue AmbientLight
		{
			get
			{
				// Reads the native color and copies its four components into a new managed value
				// on each call.
				Ogre.ColourValue* p = Ogre.OgreNative.SceneManager_getAmbientLight(
					(Ogre.SceneManager*)realObject );
				return new ColorValue( p->r, p->g, p->b, p->a );
			}
		}
		public unsafe MeshObject CreateMeshObject( string meshName )
		{
			// Returns null if the mesh cannot be loaded or the native entity is not created; the
			// entity is wrapped with its mesh resource only when both succeed.
			Mesh meshResource = MeshManager.Instance.Load( meshName );
			if( meshResource == null )
				return null;

			Ogre.Entity* ogreObject = CreateRealMeshObject( meshName );
			if( ogreObject == null )
				return null;

			return new MeshObject( ogreObject, meshResource );
		}

		public unsafe DummyMovableObject CreateDummyMovableObject()
		{
			// Native memory is allocated first and constructed in place; if allocation returns
			// null, the constructor is skipped and null is wrapped.
			OgreDummyMovableObject* ogreObject = (OgreDummyMovableObject*)__nw( 228U );
			OgreDummyMovableObject* constructedObject;
			try
			{
				constructedObject = ogreObject != null
					? Ogre.OgreNative.ExtensionWrapperDummyMovableObject_Constructor2_WrapperDummyMovableObject( ogreObject )
					: null;
			}
			catch
			{
				// Frees the raw allocation when construction throws, then rethrows the original
				// exception.
				__dl( ogreObject );
				throw;
			}
			return new DummyMovableObject( constructedObject );
		}

		/// <summary>
		/// Called when shadow settings are changed.
		/// </summary>
		public delegate void ShadowSettingsChangedDelegate(
			[MarshalAs( UnmanagedType.U1 )] bool shadowTechniqueChanged );
		public event ShadowSettingsChangedDelegate ShadowSettingsChanged;

		protected void raise_ShadowSettingsChanged( [MarshalAs( UnmanagedType.U1 )] bool shadowTechniqueChanged )
		{
			// Copying the event to a local keeps the handler from changing between the null check
			// and the call.
			ShadowSettingsChangedDelegate handler = ShadowSettingsChanged;
			if( handler != null )
				handler( shadowTechniqueChanged );
		}

		public int ShadowTextureCount
		{
			get { return shadowTextureCount; }
		}

		public PixelFormat ShadowTexturePixelFormat
		{
			get { return shadowTexturePixelFormat; }
		}

		public int ShadowTextureSize
		{
			get { return shadowTextureSize; }
		}

		public ShadowTextureCameraSetups ShadowTextureCameraSetup
		{
			get { return shadowTextureCameraSetup; }
		}

		public ShadowTechniques ShadowTechnique
		{
			get { return shadowTechnique; }
		}

		public float ShadowDirLightTextureOffset
		{
			get { return shadowDirLightTextureOffset; }
		}

		public string ShadowTextureDefaultCasterMaterialName
		{
			get { return shadowTextureDefaultCasterMaterialName; }
		}

		/// <summary>
		/// Called when fog settings are changed.
		/// </summary>
		public delegate void FogChangedDelegate( [MarshalAs( UnmanagedType.U1 )] bool fogModeChanged );
		public event FogChangedDelegate FogChanged;

		protected void raise_FogChanged( [MarshalAs( UnmanagedType.U1 )] bool fogModeChanged )
		{
			FogChangedDelegate handler = FogChanged;
			if( handler != null )
				handler( fogModeChanged );
		}

		/// <summary>
		/// This is a live key view: it reflects later additions and removals, and enumerating it
		/// while the registry changes throws.
		/// </summary>
		public Dictionary<SceneNode, SceneNode>.KeyCollection SceneNodes
		{
			get { return sceneNodes.Keys; }
		}

		public IEnumerable<MovableObject> MovableObjects
		{
			get { return movableObjects.Keys; }
		}

		//

		//scene graph events

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _UpdateSceneGraphDelegate( Camera camera );
		[EditorBrowsable( EditorBrowsableState.Never )]
		public _UpdateSceneGraphDelegate _UpdateSceneGraph
		{
			get { return _updateSceneGraph; }
			set { _updateSceneGraph = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _FindVisibleObjectsDelegate( Camera camera,
			[MarshalAs( UnmanagedType.U1 )] bool onlyShadowCasters );
		[EditorBrowsable( EditorBrowsableState.Never )]
		public _FindVisibleObjectsDelegate _FindVisibleObjects
		{
			get { return _findVisibleObjects; }
			set { _findVisibleObjects = value; }
		}

		//

		#region _LastUpdated Object List Methods

		[EditorBrowsable( EditorBrowsableState.Never )]
		public List<SceneNode> _LastCreatedSceneNodes
		{
			get { return lastCreatedSceneNodes; }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public List<SceneNode> _LastDestroyedSceneNodes
		{
			get { return lastDestroyedSceneNodes; }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public List<SceneNode> _LastTransformChangedSceneNodes
		{
			get { return lastTransformChangedSceneNodes; }
		}

		#endregion

		//

		public bool DrawModels
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return drawModels; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set { drawModels = value; }
		}
		public bool DrawEffects
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return drawEffects; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set { drawEffects = value; }
		}

		//

		[EditorBrowsable( EditorBrowsableState.Never )]
		public IEnumerable<SceneNode> _NoSceneManagementCullingSceneNodes
		{
			get { return noSceneManagementCullingSceneNodes.Keys; }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public IEnumerable<StaticMeshObject> _NoSceneManagementCullingStaticMeshObjects
		{
			get { return noSceneManagementCullingStaticMeshObjects.Keys; }
		}

		//

		public bool EnableDynamicLighting
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return enableDynamicLighting; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set { enableDynamicLighting = value; }
		}

		///////////////////////////////////////////

		private void __dtor()
		{
			DestroyRealObject();
		}

		/// <summary>
		/// A node reaches the render queue only if it is visible and has non-cleared world bounds
		/// that pass the camera's fast intersection test; hidden nodes and nodes with cleared
		/// bounds are skipped before any camera test.
		/// </summary>
		internal void SimpleFindVisibleObjects( Camera camera, [MarshalAs( UnmanagedType.U1 )] bool onlyShadowCasters )
		{
			foreach( SceneNode node in sceneNodes.Keys )
			{
				if( !node.visible )
					continue;

				Bounds bounds = node.GetWorldBounds();
				if( bounds.IsCleared() )
					continue;

				if( !camera.IsIntersectsFast( bounds ) )
					continue;

				node._AddToCurrentRenderQueue( camera, onlyShadowCasters );
			}
		}

		internal void ClearLastUpdatedSceneNodes()
		{
			lastCreatedSceneNodes.Clear();
			lastDestroyedSceneNodes.Clear();

			// Flags are reset before the list is emptied, so each node's flag stays in step with
			// its absence from the list.
			foreach( SceneNode node in lastTransformChangedSceneNodes )
				node.lastTransformChanged = false;
			lastTransformChangedSceneNodes.Clear();
		}

		internal unsafe void UpdateParticleSystemsBounds()
		{
			// Runs the pass at most once per 0.2 units of lastRenderTime. For example, with the
			// last pass at 1.0, a current time of 1.1 skips; at 1.3 the pass runs, and a particle
			// system with updateTime 1.0 (1.2 below 1.3) forces its parent node's transform
			// update.
			float currentTime = RendererWorld.Instance.lastRenderTime;

			if( lastUpdateParticleSystemsBoundsTime + 0.2f < currentTime )
			{
				lastUpdateParticleSystemsBoundsTime = currentTime;

				foreach( ParticleSystem obj in particleSystems.Keys )
				{
					if( obj.updateTime + 0.2f < currentTime )
					{
						SceneNode node = obj.parentSceneNode;
						// Particle systems not attached to a scene node are skipped.
						if( node != null )
							node._SetForceUpdateTransform();
					}
				}
			}
		}

		internal void UpdateSkies()
		{
			// Each sky is reapplied on its own from its stored settings, and nothing happens when
			// both flags are off.
			if( skyBoxInitEnabled )
				_SetSkyBox( skyBoxInitMaterialName, skyBoxInitColorScale );
			if( skyDomeInitEnabled )
				_SetSkyDome( skyDomeInitMaterialName, skyDomeInitCurvature, skyDomeInitTiling, skyDomeInitXSegments,
					skyDomeInitYSegments, skyDomeInitYSegmentsKeep, skyDomeInitColorScale );
		}

		/// <summary>
		/// Disposal releases the native object whatever the value of disposing.
		/// </summary>
		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			DestroyRealObject();
		}

		public void Dispose()
		{
			Dispose( true );
			// Finalization is suppressed after explicit disposal.
			GC.SuppressFinalize( this );
		}
	}
}
