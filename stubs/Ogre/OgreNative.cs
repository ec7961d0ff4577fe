// Stands in for the native renderer (Ogre): the flat native entry points the wrappers call
// (OgreNative, CxxUtils, Renderer, the wrappers' class-local statics).
using System;
using System.Collections.Generic;
using Engine.Renderer;

namespace Ogre
{
	internal static unsafe class OgreNative
	{
		public static ColourValue* SceneManager_getAmbientLight( SceneManager* manager )
		{
			return &manager->ambientLight;
		}

		public static OgreDummyMovableObject* ExtensionWrapperDummyMovableObject_Constructor2_WrapperDummyMovableObject(
			OgreDummyMovableObject* p )
		{
			p->boundingBox.extent = 0;
			return p;
		}

		public static void SceneManager_destroy( SceneManager* manager )
		{
			if( Root.current != null && (SceneManager*)Root.current->sceneManager == manager )
				Root.current->sceneManager = null;
			NativeHeap.Delete( manager );
		}

		public static void SceneManager_setSky( SceneManager* manager, string materialName )
		{
			manager->skyMaterialName = NativeHeap.CString( materialName );
		}

		public static void SceneManager_addRenderQueueListener( SceneManager* manager, WrapperRenderQueueListener* listener )
		{
			SceneManager.GetState( manager ).listeners.Add( (IntPtr)listener );
		}

		public static void SceneManager_removeRenderQueueListener( SceneManager* manager, WrapperRenderQueueListener* listener )
		{
			SceneManager.GetState( manager ).listeners.Remove( (IntPtr)listener );
		}

		/// <summary>
		/// The manager argument is ignored, so the node is only allocated. Ogre's SceneManager
		/// records each node it creates and destroys them all with itself.
		/// </summary>
		public static SceneNode* SceneManager_createSceneNode( SceneManager* manager )
		{
			return NativeHeap.New<SceneNode>();
		}

		public static Camera* SceneManager_createCamera( SceneManager* manager )
		{
			return Camera.New();
		}

		/// <summary>A point light at the origin with Ogre's defaults: white, range 100000, no falloff.</summary>
		public static Light* SceneManager_createLight( SceneManager* manager )
		{
			Light* light = NativeHeap.New<Light>();
			light->direction = new Vector3( 0, 0, 1 );
			light->diffuse = new ColourValue( 1, 1, 1, 1 );
			light->specular = new ColourValue( 0, 0, 0, 1 );
			light->range = 100000;
			light->constant = 1;
			light->spotInner = new Radian( (float)Math.PI / 6 );
			// The outer spot angle starts at pi/4 (45 degrees) here, where Ogre's Light starts it
			// at 40 degrees; the inner angle of 30 degrees agrees.
			light->spotOuter = new Radian( (float)Math.PI / 4 );
			light->spotFalloff = 1;
			MovableState state = NativeHeap.GetState<MovableState>( light );
			state.isLight = true;
			state.boundingBox->extent = 1;
			return light;
		}

		public static BillboardSet* SceneManager_createBillboardSet( SceneManager* manager )
		{
			BillboardSet* set = NativeHeap.New<BillboardSet>();
			NativeHeap.GetState<MovableState>( set ).boundingBox->extent = 1;
			return set;
		}

		public static RibbonTrail* SceneManager_createRibbonTrail( SceneManager* manager, int chainCount, int maxElements )
		{
			RibbonTrail* trail = NativeHeap.New<RibbonTrail>();
			trail->chainCount = chainCount;
			trail->maxElements = maxElements;
			NativeHeap.GetState<MovableState>( trail ).boundingBox->extent = 1;
			return trail;
		}

		/// <summary>A particle system made from the named template, or null when there is none.</summary>
		public static ParticleSystem* SceneManager_createParticleSystem( SceneManager* manager, string name, string templateName )
		{
			ParticleSystem* template = ParticleSystemManager_getTemplate( templateName );
			// A missing template gives null here, where Ogre's SceneManager throws. The name
			// argument is also ignored, so no name is registered or checked for duplicates.
			if( template == null )
				return null;
			ParticleSystem* system = ParticleSystem.Clone( template );
			NativeHeap.GetState<MovableState>( system ).boundingBox->extent = 1;
			return system;
		}

		public static ParticleSystem* ParticleSystemManager_getTemplate( string name )
		{
			return ParticleSystem.GetTemplate( name );
		}

		public static AxisAlignedBox* MovableObject_getBoundingBox( MovableObject* movable )
		{
			return NativeHeap.GetState<MovableState>( movable ).boundingBox;
		}

		public static bool MovableObject_getCastShadows( MovableObject* movable )
		{
			return NativeHeap.GetState<MovableState>( movable ).castShadows;
		}

		public static void MovableObject_destroy( MovableObject* movable )
		{
			MovableState state = NativeHeap.FindState<MovableState>( movable );
			if( state != null )
			{
				foreach( IntPtr child in state.children )
					NativeHeap.Delete( (void*)child );
				NativeHeap.Delete( state.boundingBox );
			}
			NativeHeap.Delete( movable );
		}

		/// <summary>Queues the object's renderables; a light only counts as a light of the frame.</summary>
		public static void SceneManager_queueMovable( SceneManager* manager, MovableObject* movable )
		{
			MovableState state = NativeHeap.GetState<MovableState>( movable );
			if( state.isLight )
			{
				( (MyOgreSceneManager*)manager )->stats.lightCount++;
				return;
			}
			if( state.renderables.Count == 0 )
				manager->queue( (Renderable*)movable, state.renderQueueGroup, 0, null );
			foreach( KeyValuePair<IntPtr, int> renderable in state.renderables )
				manager->queue( (Renderable*)renderable.Key, state.renderQueueGroup, renderable.Value,
					MaterialManager.getSingleton()->getByName( new string( ( (SubEntity*)renderable.Key )->materialName ) ) );
		}

		public static void SceneManager_queueRenderable( SceneManager* manager, Renderable* renderable, int group, int triangles )
		{
			manager->queue( renderable, group, triangles, ( (OgreStaticMeshObjectRenderable*)renderable )->material.pointer );
		}

		public static std.NativeOperationRef* GetRenderOperationHandle( Renderable* renderable )
		{
			return null;
		}

		public static RenderOperation* RenderOperation_New( int operationType )
		{
			RenderOperation* operation = NativeHeap.New<RenderOperation>();
			operation->operationType = operationType;
			return operation;
		}

		public static void RenderOperation_Delete( RenderOperation* operation )
		{
			NativeHeap.Delete( operation );
		}

		public static void VertexData_Delete( VertexData* data )
		{
			Module1.DestroyVertexData( data, 1 );
		}

		public static Light.LightTypes Light_getType( Light* light ) { return light->type; }
		public static void Light_setType( Light* light, Light.LightTypes type ) { light->type = type; }
		public static Vector3* Light_getPosition( Light* light ) { return &light->position; }
		public static Vector3* Light_getDirection( Light* light ) { return &light->direction; }
		public static ColourValue* Light_getDiffuseColour( Light* light ) { return &light->diffuse; }
		public static ColourValue* Light_getSpecularColour( Light* light ) { return &light->specular; }
		public static float Light_getAttenuationRange( Light* light ) { return light->range; }
		public static float Light_getAttenuationConstant( Light* light ) { return light->constant; }
		public static float Light_getAttenuationLinear( Light* light ) { return light->linear; }
		public static float Light_getAttenuationQuadric( Light* light ) { return light->quadratic; }
		public static Radian* Light_getSpotlightInnerAngle( Light* light ) { return &light->spotInner; }
		public static Radian* Light_getSpotlightOuterAngle( Light* light ) { return &light->spotOuter; }
		public static float Light_getSpotlightFalloff( Light* light ) { return light->spotFalloff; }
		public static void Light_setSpotlightFalloff( Light* light, float value ) { light->spotFalloff = value; }
		public static float Radian_valueRadians( Radian* radian ) { return radian->valueRadians(); }

		public static void Light_setAttenuation( Light* light, float range, float constant, float linear, float quadratic )
		{
			light->range = range;
			light->constant = constant;
			light->linear = linear;
			light->quadratic = quadratic;
		}
	}
}

namespace Engine.Renderer
{
	internal static unsafe class CxxUtils
	{
		/// <summary>Sets whether the movable object casts shadows.</summary>
		public static void SetCastShadows( Ogre.MovableObject* movable, bool castShadows )
		{
			Ogre.NativeHeap.GetState<Ogre.MovableState>( movable ).castShadows = castShadows;
		}
	}

	internal static unsafe class Renderer
	{
		internal static bool rendererShutdowned
		{
			get { return Module1.rendererShutdowned; }
		}

		public static void* HardwareBuffer_Lock( Ogre.HardwareBuffer* buffer, Ogre.HardwareBuffer.LockOptions options )
		{
			return buffer->@lock( options );
		}

		public static void HardwareBuffer_Unlock( Ogre.HardwareBuffer* buffer )
		{
			buffer->unlock();
		}

		public static uint HardwareBuffer_getSizeInBytes( Ogre.HardwareBuffer* buffer ) { return (uint)buffer->sizeInBytes; }
		public static int HardwareBuffer_getUsage( Ogre.HardwareBuffer* buffer ) { return buffer->usage; }
		/// <summary>
		/// Always false in this stub, whatever the buffer. Ogre reports whether the buffer was
		/// created in system memory.
		/// </summary>
		public static bool HardwareBuffer_isSystemMemory( Ogre.HardwareBuffer* buffer ) { return false; }
		public static bool HardwareBuffer_hasShadowBuffer( Ogre.HardwareBuffer* buffer ) { return buffer->shadowBuffer; }
		public static bool HardwareBuffer_isLocked( Ogre.HardwareBuffer* buffer ) { return buffer->locked; }

		public static Ogre.Texture* Ogre_SharedPtr_Texture_to_Ptr( NativeObject* pointer )
		{
			return ( (Ogre.TexturePtr*)pointer )->get();
		}

		public static Ogre.Resource* Ogre_Resource_TexturePointerToResourcePointer( Ogre.Resource* texture )
		{
			return texture;
		}

		public static sbyte* Ogre_TextureAsResource_getName( Ogre.Resource* resource )
		{
			return resource->mName;
		}
	}

	partial class SceneManager
	{
		static unsafe int OgreSceneManager_getShadowTextureCount( Ogre.SceneManager* manager )
		{
			return manager->shadowTextureCount;
		}

		static unsafe void* __nw( uint size )
		{
			return Ogre.NativeHeap.Alloc( (int)size );
		}

		static unsafe void __dl( void* p )
		{
			Ogre.NativeHeap.Delete( p );
		}

		/// <summary>An entity of the loaded mesh with one sub-entity per sub-mesh and its animation states.</summary>
		static unsafe Ogre.Entity* CreateRealMeshObject( string meshName )
		{
			Ogre.Mesh* mesh = Ogre.MeshManager.getSingleton().getByName( meshName );
			return mesh != null ? Ogre.Entity.Create( mesh ) : null;
		}
	}

	partial class StaticMeshObject
	{
		static unsafe void* OgreStaticMeshObjectRenderable_new()
		{
			OgreStaticMeshObjectRenderable* p = Ogre.NativeHeap.New<OgreStaticMeshObjectRenderable>();
			p->orientation.w = 1;
			p->scale = new Ogre.Vector3( 1, 1, 1 );
			p->operationType = (int)RenderOperationType.TriangleList;
			p->castShadows = true;
			return p;
		}
	}

	partial class RenderSystemCapabilities
	{
		static unsafe int unmanaged_GetNumWorldMatrices( Ogre.RenderSystemCapabilities* c ) { return c->numWorldMatrices; }
		static unsafe int unmanaged_GetNumTextureUnits( Ogre.RenderSystemCapabilities* c ) { return c->numTextureUnits; }
		static unsafe int unmanaged_GetStencilBufferBitDepth( Ogre.RenderSystemCapabilities* c ) { return c->stencilBufferBitDepth; }
		static unsafe int unmanaged_GetNumVertexBlendMatrices( Ogre.RenderSystemCapabilities* c ) { return c->numVertexBlendMatrices; }
		static unsafe int unmanaged_GetVertexProgramConstantFloatCount( Ogre.RenderSystemCapabilities* c ) { return c->vertexProgramConstantFloatCount; }
		static unsafe int unmanaged_GetVertexProgramConstantIntCount( Ogre.RenderSystemCapabilities* c ) { return c->vertexProgramConstantIntCount; }
		static unsafe int unmanaged_GetVertexProgramConstantBoolCount( Ogre.RenderSystemCapabilities* c ) { return c->vertexProgramConstantBoolCount; }
		static unsafe int unmanaged_GetFragmentProgramConstantFloatCount( Ogre.RenderSystemCapabilities* c ) { return c->fragmentProgramConstantFloatCount; }
		static unsafe int unmanaged_GetFragmentProgramConstantIntCount( Ogre.RenderSystemCapabilities* c ) { return c->fragmentProgramConstantIntCount; }
		static unsafe int unmanaged_GetFragmentProgramConstantBoolCount( Ogre.RenderSystemCapabilities* c ) { return c->fragmentProgramConstantBoolCount; }
		static unsafe int unmanaged_GetNumMultiRenderTargets( Ogre.RenderSystemCapabilities* c ) { return c->numMultiRenderTargets; }
		static unsafe float unmanaged_GetMaxPointSize( Ogre.RenderSystemCapabilities* c ) { return c->maxPointSize; }
		/// <summary>
		/// Both program versions are fixed strings and the capabilities argument is ignored. Ogre
		/// reports the versions the render system set in its capabilities.
		/// </summary>
		static unsafe std.NativeString* unmanaged_GetMaxVertexProgramVersion( Ogre.RenderSystemCapabilities* c ) { return Ogre.NativeHeap.NativeString( "vs_3_0" ); }
		static unsafe std.NativeString* unmanaged_GetMaxFragmentProgramVersion( Ogre.RenderSystemCapabilities* c ) { return Ogre.NativeHeap.NativeString( "ps_3_0" ); }
		static unsafe sbyte* unmanaged_GetStringChars( std.NativeString* s ) { return s->c_str(); }

		static unsafe bool unmanaged_HasCapability( Ogre.RenderSystemCapabilities* c, Ogre.Capabilities capability )
		{
			return ( c->capabilities & (long)capability ) == (long)capability;
		}
	}
}
