// Stands in for the native renderer (Ogre): the scene manager, its render queue, movable objects
// (entities, lights, particle systems, ribbon trails) and the wrappers' listener blocks. Movable
// state (bounds, shadow flag, renderables) hangs off each block by its address, whatever its type.
using System;
using System.Collections.Generic;
using Engine.Renderer;

/// <summary>The scene manager block; its first field is the plain scene manager the wrappers cast to.</summary>
internal unsafe partial struct MyOgreSceneManager
{
	public Ogre.SceneManager base_;
	public Ogre.Camera* currentCameraRenderScene;
	public Ogre.FrameStats stats;
	public int pendingTriangles;

	MyOgreSceneManager* Self
	{
		get { fixed( MyOgreSceneManager* p = &this ) return p; }
	}

	/// <summary>
	/// Updates the scene graph, fills the queue through the wrappers, then renders it group by group
	/// between the queue listeners' started and ended calls; Main and Overlay always run.
	/// </summary>
	public void base_renderScene( Ogre.Camera* camera, Ogre.Viewport* viewport, bool includeOverlays )
	{
		Ogre.SceneManager.State state = Ogre.SceneManager.GetState( &Self->base_ );
		Module1.UpdateSceneGraphFromOgre( Self, camera );
		state.queue.Clear();
		Module1.FindVisibleObjects( Self, camera, null, false );

		SortedDictionary<int, List<Ogre.SceneManager.QueueEntry>> groups = new SortedDictionary<int, List<Ogre.SceneManager.QueueEntry>>();
		groups[ (int)RenderQueueGroupID.Main ] = new List<Ogre.SceneManager.QueueEntry>();
		if( includeOverlays )
			groups[ (int)RenderQueueGroupID.Overlay ] = new List<Ogre.SceneManager.QueueEntry>();
		foreach( Ogre.SceneManager.QueueEntry entry in state.queue )
		{
			if( !groups.ContainsKey( entry.group ) )
				groups[ entry.group ] = new List<Ogre.SceneManager.QueueEntry>();
			groups[ entry.group ].Add( entry );
		}

		foreach( KeyValuePair<int, List<Ogre.SceneManager.QueueEntry>> group in groups )
		{
			bool repeat = true;
			while( repeat )
			{
				bool skip = false;
				foreach( IntPtr listener in state.listeners.ToArray() )
					Module1.GetRenderQueueListener( ( (WrapperRenderQueueListener*)listener )->handle ).DoRenderQueueStarted(
						(RenderQueueGroupID)group.Key, "", ref skip );
				if( !skip )
				{
					foreach( Ogre.SceneManager.QueueEntry entry in group.Value )
					{
						pendingTriangles = entry.triangles;
						Module1.RenderSingleObject( Self, (Ogre.Renderable*)entry.renderable, entry.pass, true, null );
					}
				}
				repeat = false;
				foreach( IntPtr listener in state.listeners.ToArray() )
					Module1.GetRenderQueueListener( ( (WrapperRenderQueueListener*)listener )->handle ).DoRenderQueueEnded(
						(RenderQueueGroupID)group.Key, "", ref repeat );
			}
		}
	}

	public void base_postRenderScene()
	{
		currentCameraRenderScene = null;
	}

	/// <summary>Counts the batch and its triangles; nothing is drawn.</summary>
	public void MyOgreSceneManager_RenderSingleObject_base( Ogre.Renderable* renderable, Ogre.Pass* pass,
		bool doLightIteration, std.NativeLightList* manualLightList )
	{
		stats.batchCount++;
		stats.triangleCount += pendingTriangles;
	}
}

internal unsafe partial struct MyOgreSceneManagerFactory
{
}

internal unsafe partial struct MyOgreShadowListener
{
}

internal unsafe partial struct MyLogListener
{
}

internal unsafe partial struct OgreRenderSystemListener
{
}

internal unsafe partial struct OgreVirtualArchiveFactory
{
}

internal unsafe partial struct OgreVirtualArchive
{
}

/// <summary>A data stream over a managed VirtualFileStream held by a GCHandle.</summary>
internal unsafe partial struct OgreVirtualDataStream
{
	public void* archivePtr;
}

internal unsafe partial struct WrapperRenderQueueListener
{
	public NativeListenerHandle* handle;
}

internal unsafe partial struct WrapperRenderTargetListener
{
	public void* vtable;
	public void* owner;
}

internal unsafe partial struct NativeListenerHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeCompositorHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeMovableHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeStreamHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeRenderTargetHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeStringHandle
{
	public void* ptr;
}

internal unsafe partial struct NativeBoxHandle
{
	public void* ptr;
}

/// <summary>A shared pointer to a vertex buffer, seen through its first field.</summary>
internal unsafe partial struct NativeBufferHandle
{
	public Ogre.HardwareVertexBuffer* pointer;
}

internal unsafe partial struct NativeObject
{
}

internal unsafe partial struct HackOgreAnimation
{
	public std.NativeAnimationState Animations;
}

internal unsafe partial struct HackOgreEntity
{
	public ushort mMeshLodIndex;
}

internal unsafe partial struct HackOgreParticleSystem
{
	public std.NativeParticleEmitterList EmittersList;
	public std.NativeParticleAffectorList AffectorsSet;
}

internal unsafe partial struct HackOgreCompositorChain
{
	public std.NativeCompositorChainList Pairs;
}

internal unsafe partial struct HackOgreRenderWindow
{
	public Ogre.RenderTarget target;
}

/// <summary>The renderable of a static mesh object: its geometry, material and transform.</summary>
internal unsafe partial struct OgreStaticMeshObjectRenderable
{
	public Ogre.VertexData* vertexDataObject;
	public Ogre.IndexData* indexDataObject;
	public Ogre.MaterialPtr material;
	public Ogre.Technique* forceTechniqueObject;
	public Ogre.Vector3 position;
	public Ogre.Quaternion orientation;
	public Ogre.Vector3 scale;
	public int operationType;
	public std.NativeOperationRef* operationRef;
	public bool castShadows;
	public bool useStaticLighting;
}

internal unsafe partial struct DebugGeometryRenderable
{
	public Ogre.MaterialPtr material;
	public int operationType;
	public Ogre.VertexData* vertexData;
	public float squaredViewDepth;
}

internal unsafe partial struct DummyFont
{
	public Ogre.TexturePtr fontTexture_;
}

namespace std
{
	internal unsafe partial struct NativeAnimationState
	{
		public void* first;
	}

	internal unsafe partial struct NativeParticleEmitterList
	{
		public void* first;
	}

	internal unsafe partial struct NativeParticleAffectorList
	{
		public void* first;
	}

	internal unsafe partial struct NativeCompositorChainList
	{
		public void* first;
	}

	internal unsafe partial struct NativeLightList
	{
		public void* first;
	}

	internal unsafe partial struct NativeNameValueList
	{
		public void* first;
	}

	internal unsafe partial struct NativeOperationRef
	{
		public Ogre.RenderOperation* operation;
	}
}

namespace Ogre
{
	internal unsafe partial struct SceneManager
	{
		public ColourValue ambientLight;
		public int shadowTextureCount;
		public sbyte* skyMaterialName;

		internal struct QueueEntry
		{
			public IntPtr renderable;
			public int group;
			public int triangles;
			public Pass* pass;
		}

		internal class State
		{
			public readonly List<QueueEntry> queue = new List<QueueEntry>();
			public readonly List<IntPtr> listeners = new List<IntPtr>();
		}

		public static State GetState( SceneManager* manager )
		{
			return NativeHeap.GetState<State>( manager );
		}

		public void queue( Renderable* renderable, int group, int triangles, Material* material )
		{
			fixed( SceneManager* p = &this )
			{
				QueueEntry entry;
				entry.renderable = (IntPtr)renderable;
				entry.group = group;
				entry.triangles = triangles;
				// Only the first pass of the first technique is kept, so each queued entry is one
				// batch. Ogre picks the best technique for the scheme and LOD, then renders every
				// pass of it.
				Technique* technique = material != null ? material->getTechnique( 0 ) : null;
				entry.pass = technique != null && Technique.GetPasses( technique ).Count != 0 ? technique->getPass( 0 ) : null;
				GetState( p ).queue.Add( entry );
			}
		}
	}

	/// <summary>What the stand-in keeps for every movable object, whatever its native type.</summary>
	internal unsafe class MovableState
	{
		public AxisAlignedBox* boundingBox = NativeHeap.New<AxisAlignedBox>();
		public bool castShadows = true;
		public bool isLight;
		public int renderQueueGroup = (int)RenderQueueGroupID.Main;
		/// <summary>Renderable blocks with their triangle counts; empty means the object itself.</summary>
		public readonly List<KeyValuePair<IntPtr, int>> renderables = new List<KeyValuePair<IntPtr, int>>();
		/// <summary>Child blocks freed with the object.</summary>
		public readonly List<IntPtr> children = new List<IntPtr>();
	}

	internal unsafe partial struct MovableObject
	{
	}

	internal unsafe partial struct Light
	{
		public enum LightTypes
		{
			LT_POINT = 0,
			LT_DIRECTIONAL = 1,
			LT_SPOTLIGHT = 2,
		}

		public LightTypes type;
		public Vector3 position;
		public Vector3 direction;
		public ColourValue diffuse;
		public ColourValue specular;
		public float range, constant, linear, quadratic;
		public Radian spotInner, spotOuter;
		public float spotFalloff;
		public bool mAllowStaticLighting;
	}

	internal unsafe partial struct RibbonTrail
	{
		public int chainCount;
		public int maxElements;
	}

	internal unsafe partial struct Entity
	{
		public Mesh* mesh;
		public int mLastRenderedLod;
		public bool normaliseNormals;
		public float meshLodBias;
		public ushort maxMeshLodIndex, minMeshLodIndex;
		public SkeletonInstance* skeleton;

		internal class State
		{
			public readonly List<IntPtr> subEntities = new List<IntPtr>();
			public readonly List<IntPtr> animationStates = new List<IntPtr>();
		}

		/// <summary>An entity of the mesh: one sub-entity per sub-mesh, a state per animation, a copy of the skeleton.</summary>
		public static Entity* Create( Mesh* mesh )
		{
			Entity* entity = NativeHeap.New<Entity>();
			entity->mesh = mesh;
			entity->meshLodBias = 1;
			State state = NativeHeap.GetState<State>( entity );
			MovableState movable = NativeHeap.GetState<MovableState>( entity );
			*movable.boundingBox = mesh->bounds;
			for( ushort n = 0; n < mesh->getNumSubMeshes(); n++ )
			{
				SubEntity* subEntity = NativeHeap.New<SubEntity>();
				subEntity->subMesh = mesh->getSubMesh( n );
				subEntity->materialName = subEntity->subMesh->materialName;
				state.subEntities.Add( (IntPtr)subEntity );
				movable.children.Add( (IntPtr)subEntity );
				IndexData* indexData = subEntity->subMesh->indexData;
				movable.renderables.Add( new KeyValuePair<IntPtr, int>( (IntPtr)subEntity, indexData != null ? indexData->indexCount / 3 : 0 ) );
			}
			List<IntPtr> animations = new List<IntPtr>();
			for( ushort n = 0; n < mesh->getNumAnimations(); n++ )
				animations.Add( (IntPtr)mesh->getAnimation( n ) );
			Skeleton* skeleton = mesh->skeleton.pointer;
			if( skeleton != null )
			{
				animations.AddRange( Skeleton.GetAnimations( skeleton ) );
				entity->skeleton = NativeHeap.New<SkeletonInstance>();
				movable.children.Add( (IntPtr)entity->skeleton );
				Dictionary<IntPtr, IntPtr> copies = new Dictionary<IntPtr, IntPtr>();
				foreach( IntPtr bone in NativeHeap.GetState<Skeleton.Bones>( skeleton ).list )
				{
					Bone* source = (Bone*)bone;
					Bone* copy = Skeleton.CreateBone( (Skeleton*)entity->skeleton, NativeHeap.ToNet( source->name ), null );
					copy->position = source->position;
					copy->orientation = source->orientation;
					copies[ bone ] = (IntPtr)copy;
					movable.children.Add( (IntPtr)copy );
				}
				foreach( IntPtr bone in NativeHeap.GetState<Skeleton.Bones>( skeleton ).list )
				{
					if( ( (Bone*)bone )->parent != null )
						( (Bone*)copies[ bone ] )->parent = (Bone*)copies[ (IntPtr)( (Bone*)bone )->parent ];
				}
			}
			foreach( IntPtr a in animations )
			{
				AnimationState* animationState = NativeHeap.New<AnimationState>();
				animationState->animationName = ( (Animation*)a )->name;
				animationState->length = ( (Animation*)a )->length;
				animationState->weight = 1;
				animationState->loop = true;
				state.animationStates.Add( (IntPtr)animationState );
				movable.children.Add( (IntPtr)animationState );
			}
			return entity;
		}

		State EntityState
		{
			get { fixed( Entity* p = &this ) return NativeHeap.GetState<State>( p ); }
		}

		public uint getNumSubEntities()
		{
			return (uint)EntityState.subEntities.Count;
		}

		public SubEntity* getSubEntity( uint index )
		{
			return (SubEntity*)EntityState.subEntities[ (int)index ];
		}

		public int getNumAnimationStates()
		{
			return EntityState.animationStates.Count;
		}

		public AnimationState* getAnimationState( int index )
		{
			// Looks the state up by index in the list built by Create. Ogre's getAnimationState
			// takes an animation name and throws when the entity has no state of that name.
			return (AnimationState*)EntityState.animationStates[ index ];
		}

		public void setMeshLodBias( float factor, ushort maxDetailIndex, ushort minDetailIndex )
		{
			meshLodBias = factor;
			maxMeshLodIndex = maxDetailIndex;
			minMeshLodIndex = minDetailIndex;
		}

		public SkeletonInstance* getSkeleton()
		{
			return skeleton;
		}

		public bool getNormaliseNormals()
		{
			return normaliseNormals;
		}

		public void setNormaliseNormals( bool value )
		{
			normaliseNormals = value;
		}

		/// <summary>Animation is applied when drawing; the stand-in draws nothing.</summary>
		public void _updateAnimation()
		{
		}
	}

	internal unsafe partial struct SubEntity
	{
		public sbyte* materialName;
		public SubMesh* subMesh;

		public sbyte* getMaterialName()
		{
			return materialName;
		}

		public void setMaterialName( string name )
		{
			// Only the name is stored. Ogre's setMaterialName also looks the material up, and when
			// none is found it logs a message and falls back to BaseWhite.
			materialName = NativeHeap.CString( name );
		}
	}

	internal unsafe partial struct AnimationState
	{
		public sbyte* animationName;
		public float length;
		public float timePosition;
		public float weight;
		public bool enabled;
		public bool loop;

		public sbyte* getAnimationName() { return animationName; }
		public float getLength() { return length; }
		public bool getEnabled() { return enabled; }
		public void setEnabled( bool value ) { enabled = value; }
		public bool getLoop() { return loop; }
		public void setLoop( bool value ) { loop = value; }
		public float getTimePosition() { return timePosition; }
		public float getWeight() { return weight; }
		public void setWeight( float value ) { weight = value; }

		/// <summary>A looped state wraps into [0, length); otherwise it is clamped to it.</summary>
		public void setTimePosition( float time )
		{
			if( loop && length > 0 )
			{
				time %= length;
				if( time < 0 )
					time += length;
			}
			timePosition = Math.Max( 0, Math.Min( length, time ) );
		}

		public void addTime( float offset )
		{
			setTimePosition( timePosition + offset );
		}

		public bool hasEnded()
		{
			return timePosition >= length && !loop;
		}
	}

	internal unsafe partial struct SkeletonInstance
	{
	}
}
