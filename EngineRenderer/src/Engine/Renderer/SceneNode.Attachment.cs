/*
 * Scene node members that tie nodes to the scene manager and to movable objects. A new node
 * registers in the manager's node table and in its list of recently created nodes. Attach and
 * Detach keep each object's parentSceneNode in step with the node's list. ReleaseRealObject
 * unlinks both before freeing the native node, and UpdateBounds rebuilds the world box from the
 * attached objects.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class SceneNode
	{
		public unsafe SceneNode()
		{
			realObject = Ogre.OgreNative.SceneManager_createSceneNode( (Ogre.SceneManager*)SceneManager.Instance.realObject );
			movableObjects = new List<MovableObject>();
			visible = true;
			rotation = Quat.Identity;
			scale = new Vec3( 1, 1, 1 );
			allowSceneManagementCulling = true;
			bounds = Bounds.Cleared;
			SceneManager.Instance.sceneNodes.Add( this, this );
			SceneManager.Instance.lastCreatedSceneNodes.Add( this );
		}

		public void Attach( MovableObject movableObject )
		{
			movableObjects.Add( movableObject );
			movableObject.parentSceneNode = this;
			_SetForceUpdateTransform();
		}

		public void Detach( MovableObject movableObject )
		{
			if( movableObjects.Remove( movableObject ) )
			{
				movableObject.parentSceneNode = null;
				_SetForceUpdateTransform();
			}
		}

		internal unsafe void ReleaseRealObject()
		{
			if( realObject == null )
				return;
			foreach( MovableObject movableObject in movableObjects )
				movableObject.parentSceneNode = null;
			movableObjects.Clear();
			SceneManager manager = SceneManager.Instance;
			if( manager != null )
			{
				manager.sceneNodes.Remove( this );
				manager.noSceneManagementCullingSceneNodes.Remove( this );
				manager.lastCreatedSceneNodes.Remove( this );
				manager.lastTransformChangedSceneNodes.Remove( this );
				// The node leaves the manager's node and per-frame lists but is added to
				// lastDestroyedSceneNodes.
				manager.lastDestroyedSceneNodes.Add( this );
			}
			Ogre.NativeHeap.Delete( realObject );
			realObject = null;
		}

		/// <summary>
		/// The world bounds enclose the local bounds of every attached object, scaled, rotated and
		/// moved by the node's transform.
		/// </summary>
		internal unsafe void UpdateBounds()
		{
			shouldBoundsUpdate = false;
			bounds = Bounds.Cleared;
			foreach( MovableObject movableObject in movableObjects )
			{
				Bounds local = Module1.ToNet( Ogre.OgreNative.MovableObject_getBoundingBox( movableObject.realObject ) );
				if( local.IsCleared() )
					continue;
				// Each bit of n picks the minimum or maximum on one axis, so n = 0..7 visits all
				// eight corners; for example, n = 5 gives (max X, min Y, max Z).
				for( int n = 0; n < 8; n++ )
				{
					Vec3 corner = new Vec3( ( n & 1 ) != 0 ? local.Maximum.X : local.Minimum.X,
						( n & 2 ) != 0 ? local.Maximum.Y : local.Minimum.Y, ( n & 4 ) != 0 ? local.Maximum.Z : local.Minimum.Z );
					// Each corner is scaled, then rotated, then moved, so the result boxes the
					// transformed corners and can be larger than the object.
					bounds.Add( position + rotation * new Vec3( corner.X * scale.X, corner.Y * scale.Y, corner.Z * scale.Z ) );
				}
			}
		}
	}
}
