/*
 * Wraps a native scene node pointer and keeps a managed copy of its position, rotation, scale,
 * visibility and world bounds. Setting any transform property calls _SetForceUpdateTransform. That
 * registers the node once in the scene manager's changed-node list and marks the bounds stale, so
 * GetWorldBounds recomputes them lazily. _AddToCurrentRenderQueue filters the attached movable
 * objects by their visibility and the scene manager's draw switches, then hands each remaining one
 * to its own queueing call. Disposing and Destroy release the native object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// It is possible to get access to read it if necessary.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public partial class SceneNode : IDisposable
	{
		/// <summary>
		/// Native node pointer; GetWorldBounds treats null as having no bounds at all.
		/// </summary>
		internal unsafe Ogre.SceneNode* realObject;

		internal bool visible;
		internal Vec3 position;
		internal Quat rotation;
		internal Vec3 scale;
		/// <summary>
		/// True once this node has been added to the scene manager's changed-node list; while it
		/// stays true, further transform changes do not add the node again.
		/// </summary>
		internal bool lastTransformChanged;
		internal Bounds bounds;
		/// <summary>
		/// Marks the cached bounds as stale so the next GetWorldBounds call runs UpdateBounds
		/// first.
		/// </summary>
		internal bool shouldBoundsUpdate;
		internal List<MovableObject> movableObjects;

		/// <summary>
		/// Can be used for any purpose.
		/// </summary>
		internal object _mapData; //MapData

		internal int getSceneObjectsCounter;

		/// <summary>
		/// User data.
		/// </summary>
		internal object userData;

		/// <summary>
		/// Internal user data.
		/// </summary>
		internal object internalUserData;

		internal bool allowSceneManagementCulling;

		/////////////////////////////////////////

		void Destroy()
		{
			ReleaseRealObject();
		}

		public Vec3 Position
		{
			get { return position; }
			set { position = value; _SetForceUpdateTransform(); }
		}

		public Quat Rotation
		{
			get { return rotation; }
			set { rotation = value; _SetForceUpdateTransform(); }
		}

		public Vec3 Scale
		{
			get { return scale; }
			set { scale = value; _SetForceUpdateTransform(); }
		}

		public bool Visible
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return visible; }
		}

		/////////////////////////////////////////

		public unsafe Bounds GetWorldBounds()
		{
			// Without a native node there is nothing to measure, so a cleared bounds value is
			// returned instead of the cached one.
			if( realObject == null )
				return Bounds.Cleared;

			if( shouldBoundsUpdate )
				UpdateBounds();
			return bounds;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _AddToCurrentRenderQueue( Camera camera,
			[MarshalAs( UnmanagedType.U1 )]bool onlyShadowCasters )
		{
			for( int i = 0; i < movableObjects.Count; i++ )
			{
				MovableObject movableObject = movableObjects[ i ];

				if( !movableObject.visible )
					continue;

				//check add to rendering queue
				MovableObject.MovableTypes movableType = movableObject.movableType;
				// Mesh objects are dropped when model drawing is off, and particle systems, ribbon
				// trails and billboard sets are dropped when effect drawing is off; with
				// drawEffects false and drawModels true, a visible ribbon trail is skipped but a
				// visible mesh is still queued.
				if( !SceneManager.Instance.drawModels && movableType == MovableObject.MovableTypes.MeshObject )
					continue;
				if( !SceneManager.Instance.drawEffects )
				{
					if( movableType == MovableObject.MovableTypes.ParticleSystem ||
						movableType == MovableObject.MovableTypes.RibbonTrail ||
						movableType == MovableObject.MovableTypes.BillboardSet )
					{
						continue;
					}
				}

				movableObject._AddToCurrentRenderQueue( camera, onlyShadowCasters );
			}
		}

		public List<MovableObject> MovableObjects
		{
			get { return movableObjects; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public object _MapData
		{
			get { return _mapData; }
			set { _mapData = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public int _GetSceneObjectsCounter
		{
			get { return getSceneObjectsCounter; }
			set { getSceneObjectsCounter = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetForceUpdateTransform()
		{
			for( int i = 0; i < movableObjects.Count; i++ )
			{
				MovableObject movableObject = movableObjects[ i ];

				// Each attached particle system has its update time reset to the renderer's last
				// render time whenever the node's transform changes.
				if( movableObject.movableType == MovableObject.MovableTypes.ParticleSystem )
				{
					ParticleSystem particleSystem = (ParticleSystem)movableObject;
					particleSystem.updateTime = RendererWorld.Instance.lastRenderTime;
				}
			}

			// Setting Position and then Rotation in the same frame reaches this check twice, but
			// the node is added to the list only on the first call.
			if( !lastTransformChanged )
			{
				//add to list last changed scene nodes
				SceneManager.Instance.lastTransformChangedSceneNodes.Add( this );
				lastTransformChanged = true;
			}

			shouldBoundsUpdate = true;
		}

		/// <summary>
		/// Data for rendering logic level.
		/// </summary>
		[System.ComponentModel.Browsable( false )]
		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		/// <summary>
		/// Can be used internal rendering management.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[System.ComponentModel.Browsable( false )]
		public object _InternalUserData
		{
			get { return internalUserData; }
			set { internalUserData = value; }
		}

		[System.ComponentModel.Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool AllowSceneManagementCulling
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return allowSceneManagementCulling; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set
			{
				// Only an actual change touches the scene manager's collection, so assigning the
				// current value again neither adds nor removes the node.
				if( allowSceneManagementCulling != value )
				{
					allowSceneManagementCulling = value;
					// Nodes that disallow scene management culling are kept in the scene manager's
					// exclusion collection; re-enabling culling takes the node back out.
					if( value )
						SceneManager.Instance.noSceneManagementCullingSceneNodes.Remove( this );
					else
						SceneManager.Instance.noSceneManagementCullingSceneNodes.Add( this, 0 );
				}
			}
		}

		/////////////////////

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			// The native object is released the same way whether or not disposing is true.
			ReleaseRealObject();
		}

		public void Dispose()
		{
			Dispose( true );
			// The native object is already released at this point, so finalization is suppressed.
			GC.SuppressFinalize( this );
		}
	}
}
