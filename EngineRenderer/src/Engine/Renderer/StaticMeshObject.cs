/*
 * Wraps a native renderable struct, allocated in the constructor and released through
 * DestroyRealRenderable from Dispose or Destroy. Most setters copy the managed value into a field
 * of that struct, and position, rotation and scale changes call UpdateRealRenderableTransform.
 * Bounds, render queue group, visibility distance and user data stay on the managed side only.
 * Turning off AllowSceneManagementCulling adds the object to the scene manager's
 * noSceneManagementCullingStaticMeshObjects collection, and turning it back on removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a static mesh object.
	/// </summary>
	public unsafe partial class StaticMeshObject : IDisposable
	{
		/// <summary>
		/// Native renderable that the setters write through. Only CastShadows and UseStaticLighting
		/// check it for null; the other setters dereference it directly.
		/// </summary>
		internal OgreStaticMeshObjectRenderable* realRenderable;

		//transformation
		internal Bounds bounds;
		internal Vec3 position;
		internal Quat rotation;
		internal Vec3 scale;

		//drawing
		internal VertexData vertexData;
		internal IndexData indexData;
		/// <summary>
		/// When true, this object owns its vertex and index data, and replacing either one disposes
		/// the previous instance.
		/// </summary>
		internal bool needDisposeVertexIndexData;

		internal Material material;
		internal Technique forceTechnique;

		//common
		internal object _mapData;
		internal int getSceneObjectsCounter;

		//render
		internal RenderQueueGroupID renderQueueGroup;

		//visibility

		internal float visibilityDistance;
		/// <summary>
		/// Square of visibilityDistance, recomputed by the VisibilityDistance setter and read
		/// through _VisibilityDistanceSqr.
		/// </summary>
		internal float visibilityDistanceSqr;

		//other
		internal object userData;
		internal object internalUserData;

		/// <summary>
		/// Mirrors scene manager membership: false means this object is in
		/// noSceneManagementCullingStaticMeshObjects.
		/// </summary>
		internal bool allowSceneManagementCulling;

		public StaticMeshObject( Bounds bounds, Vec3 position, Quat rotation, Vec3 scale, Material material, VertexData vertexData, IndexData indexData, bool needDisposeVertexIndexData )
		{
			// Allocated before anything else because the setters called below write into the
			// native struct.
			realRenderable = (OgreStaticMeshObjectRenderable*)OgreStaticMeshObjectRenderable_new();

			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			// Assigned to the field rather than the property, so construction never touches the
			// scene manager collection; true matches not being in it.
			this.allowSceneManagementCulling = true;
			UpdateBounds( bounds );

			UpdateRealRenderableTransform();
			Material = material;

			// The fields are still null and the ownership flag is still false at this point, so
			// these assignments dispose nothing; the flag is stored afterwards.
			VertexData = vertexData;
			IndexData = indexData;
			this.needDisposeVertexIndexData = needDisposeVertexIndexData;
			renderQueueGroup = RenderQueueGroupID.Main;
		}

		private void Destroy()
		{
			DestroyRealRenderable();
		}

		public Bounds Bounds
		{
			get { return bounds; }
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

		public VertexData VertexData
		{
			get { return vertexData; }
			set
			{
				// Reassigning the same instance is skipped; otherwise an owned buffer would be
				// disposed and then kept.
				if( vertexData != value )
				{
					// The old buffer is disposed before the new one replaces it, and only when
					// this object owns its data.
					if( needDisposeVertexIndexData )
						if( vertexData != null )
							vertexData.Dispose();

					vertexData = value;
					if( value != null )
						realRenderable->vertexDataObject = value.realObject;
					else
						realRenderable->vertexDataObject = null;
				}
			}
		}

		public IndexData IndexData
		{
			get { return indexData; }
			set
			{ 
				// Same ownership and same-instance rules as VertexData.
				if( indexData != value )
				{
					if( needDisposeVertexIndexData )
						if( indexData != null )
							indexData.Dispose();

					indexData = value;
					if( value != null )
						realRenderable->indexDataObject = value.realObject;
					else
						realRenderable->indexDataObject = null;
				}
			}
		}

		public Material Material
		{
			get { return material; }
			set
			{
				material = value;
				// A null material clears the native material pointer instead of leaving the old
				// one in place.
				realRenderable->material.pointer = value != null ? value.realObject : null;
			}
		}

		public Vec3 Position
		{
			get { return position; }
			set
			{
				position = value;
				UpdateRealRenderableTransform();
			}
		}

		public Quat Rotation
		{
			get { return rotation; }
			set
			{
				rotation = value;
				UpdateRealRenderableTransform();
			}
		}

		public Vec3 Scale
		{
			get { return scale; }
			set
			{
				scale = value;
				UpdateRealRenderableTransform();
			}
		}

		public Technique ForceTechnique
		{
			get { return forceTechnique; }
			set
			{
				if( forceTechnique != value )
				{
					forceTechnique = value;
					if( value != null )
						realRenderable->forceTechniqueObject = value.realObject;
					else
						realRenderable->forceTechniqueObject = null;
				}
			}
		}

		public delegate void AddToRenderQueueDelegate( StaticMeshObject staticMeshObject, Camera camera, ref bool allowRender );
		internal AddToRenderQueueDelegate addToRenderQueueEvent;
		public event AddToRenderQueueDelegate AddToRenderQueue
		{
			// The event is stored in an internal field so that RaiseAddToRenderQueue can invoke
			// it. Handlers receive allowRender by reference, and each one sees the value left by
			// the previous handler.
			add { addToRenderQueueEvent = (AddToRenderQueueDelegate)Delegate.Combine( addToRenderQueueEvent, value ); }
			remove { addToRenderQueueEvent = (AddToRenderQueueDelegate)Delegate.Remove( addToRenderQueueEvent, value ); }
		}

		internal void RaiseAddToRenderQueue( StaticMeshObject staticMeshObject, Camera camera, ref bool allowRender )
		{
			// The local copy keeps a handler removed between the null check and the call from
			// causing a null invocation.
			AddToRenderQueueDelegate handler = addToRenderQueueEvent;
			if( handler != null )
				handler( staticMeshObject, camera, ref allowRender );
		}

		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public object _InternalUserData
		{
			get { return internalUserData; }
			set { internalUserData = value; }
		}

		public RenderOperationType OperationType
		{
			// The native struct stores the operation type as an int, so it is cast in both
			// directions.
			get { return (RenderOperationType)realRenderable->operationType; }
			set { realRenderable->operationType = (int)value; }
		}

		public RenderQueueGroupID RenderQueueGroup
		{
			get { return renderQueueGroup; }
			set { renderQueueGroup = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the is culling this object as a whole object by the scene manager (or render system).
		/// </summary>
		/// <remarks>
		/// The scene manager uses indexes for determining visible objects. If allow is false, the object will be always in the render list.
		/// This rule does not apply for the render system.
		/// </remarks>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		public bool AllowSceneManagementCulling
		{

			get { return allowSceneManagementCulling; }
			set
			{
				// The collection is updated only on an actual change, so repeated assignments of
				// the same value never add or remove the object twice.
				if( allowSceneManagementCulling != value )
				{
					allowSceneManagementCulling = value;

					if( value )
					{
						//remove from noSceneManagementCullingStaticMeshObjects
						SceneManager.Instance.noSceneManagementCullingStaticMeshObjects.Remove( this );
					}
					else
					{
						//add to noSceneManagementCullingStaticMeshObjects
						SceneManager.Instance.noSceneManagementCullingStaticMeshObjects.Add( this, 0 );
					}
				}
			}
		}

		/// <summary>
		/// Equal zero if has no visible distance.
		/// </summary>
		public float VisibilityDistance
		{
			get { return visibilityDistance; }
			set
			{
				visibilityDistance = value;
				// For example, a distance of 30 stores 900, and zero stores zero.
				visibilityDistanceSqr = value * value;
			}
		}

		/// <summary>
		/// Gets squared of the visiblity distance.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public float _VisibilityDistanceSqr
		{
			get { return visibilityDistanceSqr; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the object's shadow is projected to the scene.
		/// </summary>
		public bool CastShadows
		{
			get
			{
				// While realRenderable is null, reading returns false and writing is ignored; the
				// same applies to UseStaticLighting.
				if( realRenderable == null )
					return false;
				return realRenderable->castShadows;
			}
			set
			{
				if( realRenderable != null )
					realRenderable->castShadows = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this object is affected by the static lighting.
		/// </summary>
		public bool UseStaticLighting
		{
			get
			{
				if( realRenderable == null )
					return false;
				return realRenderable->useStaticLighting;
			}
			set
			{
				if( realRenderable != null )
					realRenderable->useStaticLighting = value;
			}
		}

		/// <summary>
		/// The disposing argument is ignored, and the native renderable is destroyed on both paths.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			DestroyRealRenderable();
		}

		public void Dispose()
		{
			Dispose( true );
			// The native resources have already been released, so finalization is suppressed.
			GC.SuppressFinalize( this );
		}
	}
}
