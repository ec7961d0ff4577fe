/*
 * Bridges a native rendering library and the managed engine. Static helpers convert math and color
 * values in both directions, expose addresses of fields inside native structs, and receive
 * callbacks that native wrapper objects route into managed singletons and objects. Native wrappers
 * find their managed partners through GCHandle values stored as raw pointers. Each
 * Alloc/Set/Get/Free group creates an empty handle, points it at a listener, compositor instance,
 * movable object or stream, reads it back in callbacks, and frees it when the native side is done.
 * A separate routine maps an adapter description string to a generation code.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.FileSystem;

internal unsafe partial class Module1
{
	/// <summary>
	/// Returns the address of the field inside the native struct rather than a copy, so writes
	/// through the result change the native object; the pointer is only usable while thisPtr is.
	/// </summary>
	internal static std.NativeAnimationState* GetAnimationStatePtr( HackOgreAnimation* thisPtr )
	{
		return &thisPtr->Animations;
	}

	/// <summary>
	/// Copies the native characters into a new managed string, which keeps no link to the native
	/// buffer afterwards.
	/// </summary>
	internal static string ToNet( std.NativeString* str )
	{
		return new string( str->c_str() );
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Rect ToNet( Ogre.NativeRect* v )
	{
		// Native fields map one to one onto Rect's left, top, right, bottom order.
		Rect result = new Rect( v->left, v->top, v->right, v->bottom );
		return result;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.ColourValue* ToOgre( Ogre.ColourValue* result, ColorValue v )
	{
		// Like every ToOgre overload here, it fills caller-owned memory and returns the same
		// pointer, so the call can be nested as an argument to a native method.
		result->set( v.Red, v.Green, v.Blue, v.Alpha );
		return result;
	}
	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static ColorValue ToNet( Ogre.ColourValue* v )
	{
		ColorValue result = new ColorValue( v->r, v->g, v->b, v->a );
		return result;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.Vector3* ToOgre( Ogre.Vector3* result, Vec3 v )
	{
		result->set( v.X, v.Y, v.Z );
		return result;
	}
	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Vec3 ToNet( Ogre.Vector3* v )
	{
		Vec3 result = new Vec3( v->x, v->y, v->z );
		return result;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.Radian* ToOgre( Ogre.Radian* result, ref Radian v )
	{
		// The float conversion of the managed Radian goes to the native setter; ToNet reads it
		// back with valueRadians, so the two overloads round-trip.
		result->Radian_( (float)v );
		return result;
	}
	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Radian ToNet( Ogre.Radian* v )
	{
		Radian result = new Radian( v->valueRadians() );
		return result;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Bounds ToNet( Ogre.AxisAlignedBox* v )
	{
		// Reads the max and min corners through native accessor pointers, copies their components
		// at once, then builds Bounds in min-then-max order.
		Ogre.Vector3* maximum = v->getMaximum();
		Vec3 max = new Vec3( maximum->x, maximum->y, maximum->z );
		Ogre.Vector3* minimum = v->getMinimum();
		Vec3 min = new Vec3( minimum->x, minimum->y, minimum->z );
		Bounds result = new Bounds( min, max );
		return result;
	}

	#region RenderQueueListener handle

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeListenerHandle* AllocListenerHandle( NativeListenerHandle* thisPtr )
	{
		// GCHandle.Alloc(null) creates a normal handle with no target yet; its IntPtr form is
		// stored in the native struct so native code can hold it as a plain pointer. Until
		// SetRenderQueueListener runs, GetRenderQueueListener returns null.
		thisPtr->ptr = GCHandle.ToIntPtr( GCHandle.Alloc( null ) ).ToPointer();
		return thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeListenerHandle( NativeListenerHandle* thisPtr )
	{
		// Free releases the handle slot so the listener can be collected; ptr is then set to null
		// to mark the handle as released.
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeListenerHandle* SetRenderQueueListener( NativeListenerHandle* thisPtr, RenderQueueListener listener )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		// A normal handle keeps its target reachable, so the listener stays alive for the native
		// side until FreeListenerHandle.
		handle.Target = listener;
		return thisPtr;
	}

	#endregion

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.Quaternion* ToOgre( Ogre.Quaternion* result, Quat v )
	{
		*result = new Ogre.Quaternion( v.W, v.X, v.Y, v.Z );
		return result;
	}
	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Quat ToNet( Ogre.Quaternion* v )
	{
		// The native constructor in ToOgre takes W first, while Quat takes X, Y, Z, W, so the two
		// overloads reorder components: Quat (0,0,0,1) becomes native (1,0,0,0) and reads back as
		// (0,0,0,1).
		Quat result = new Quat( v->x, v->y, v->z, v->w );
		return result;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Plane ToNet( Ogre.Plane* v )
	{
		// The three normal components and the distance d fill Plane's four-value constructor.
		Plane result = new Plane( v->normal.x, v->normal.y, v->normal.z, v->d );
		return result;
	}

	#region WrapperCompositorInstanceListener

	internal static void CreateCompositorTexture( WrapperCompositorInstanceListener* thisPtr, std.NativeString* definitionName, uint* width, uint* height )
	{
		// width and height are in-out. The native size is copied into a Vec2i so the managed
		// compositor instance can change it by ref.
		Vec2i size = new Vec2i( ( int )*width, ( int )*height );

		string nameNet = new string( definitionName->c_str() );
		// owner holds a GCHandle whose target is the managed CompositorInstance for this native
		// listener.
		CompositorInstance instance = (CompositorInstance)( (GCHandle)new IntPtr( thisPtr->owner ) ).Target;
		instance.DoCreateTexture( nameNet, ref size );

		// Values below 1 are raised to 1 before being written back, e.g. 0 by 300 returns 1 by
		// 300, so the native texture never gets a zero or negative size.
		if( size.X < 1 )
			size.X = 1;
		if( size.Y < 1 )
			size.Y = 1;

		*width = ( uint )size.X;
		*height = ( uint )size.Y;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeCompositorHandle* AllocCompositorHandle( NativeCompositorHandle* thisPtr )
	{
		// Same handle pattern as the listener group: empty on creation, filled by
		// SetCompositorInstance, released by FreeCompositorHandle.
		thisPtr->ptr = GCHandle.ToIntPtr( GCHandle.Alloc( null ) ).ToPointer();
		return thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeCompositorHandle( NativeCompositorHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeCompositorHandle* SetCompositorInstance( NativeCompositorHandle* thisPtr, CompositorInstance instance )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Target = instance;
		return thisPtr;
	}

	/// <summary>
	/// Returns null if SetCompositorInstance has not run since AllocCompositorHandle.
	/// </summary>
	internal static CompositorInstance GetCompositorInstance( NativeCompositorHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		return (CompositorInstance)handle.Target;
	}

	#endregion

	internal static System.Reflection.Assembly FindLoadedAssembly( System.Reflection.AssemblyName assemblyName )
	{
		System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
		for( int i = 0; i < assemblies.Length; i++ )
		{
			System.Reflection.Assembly assembly = assemblies[ i ];
			// Compares full display names with string equality, so name, version, culture and key
			// token must all match; the first match in the returned order wins.
			if( assembly.FullName == assemblyName.FullName )
				return assembly;
		}
		//no such assembly exists in the current application domain.
		return null;
	}

	#region DebugGeometryRenderable

	internal static Ogre.MaterialPtr* GetDebugMaterial( DebugGeometryRenderable* thisPtr )
	{
		return &thisPtr->material;
	}

	/// <summary>
	/// Sets up non-indexed drawing straight from the renderable's vertex data, and points
	/// srcRenderable back at the same struct so the operation can be traced to its owner.
	/// </summary>
	internal static void FillDebugRenderOperation( DebugGeometryRenderable* thisPtr, Ogre.RenderOperation* op )
	{
		op->useIndexes = false;
		op->operationType = thisPtr->operationType;
		op->vertexData = thisPtr->vertexData;
		op->srcRenderable = (Ogre.Renderable*)thisPtr;
	}

	/// <summary>
	/// Returns the depth already stored in the renderable rather than computing one from cam.
	/// </summary>
	internal static float GetDebugSquaredViewDepth( DebugGeometryRenderable* thisPtr, Ogre.Camera* cam )
	{
		return thisPtr->squaredViewDepth;
	}

	#endregion

	internal static Ogre.TexturePtr* GetDummyFontTexture( DummyFont* thisPtr )
	{
		return &thisPtr->fontTexture_;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.Vector4* ToOgre( Ogre.Vector4* result, Vec4 v )
	{
		result->set( v.X, v.Y, v.Z, v.W );
		return result;
	}

	#region GuiRendererItemRenderable

	internal static Ogre.MaterialPtr* GetGuiMaterial( GuiRendererItemRenderable* thisPtr )
	{
		return &thisPtr->material;
	}

	/// <summary>
	/// Fills the operation the same way as FillDebugRenderOperation, for the GUI renderable.
	/// </summary>
	internal static void FillGuiRenderOperation( GuiRendererItemRenderable* thisPtr, Ogre.RenderOperation* op )
	{
		op->useIndexes = false;
		op->operationType = thisPtr->operationType;
		op->vertexData = thisPtr->vertexData;
		op->srcRenderable = (Ogre.Renderable*)thisPtr;
	}

	/// <summary>
	/// Both transform getters dereference transformData, so it must point at valid TransformData
	/// before they are called.
	/// </summary>
	internal static Ogre.Quaternion* GetGuiTransformOrientation( GuiRendererItemRenderable* thisPtr )
	{
		return &thisPtr->transformData->orientation;
	}

	internal static Ogre.Vector3* GetGuiTransformPosition( GuiRendererItemRenderable* thisPtr )
	{
		return &thisPtr->transformData->position;
	}

	internal static GuiRendererItemRenderable.TransformData* ResetTransformData( GuiRendererItemRenderable.TransformData* result )
	{
		// Position becomes the zero vector and orientation (w,x,y,z) = (1,0,0,0), the identity
		// rotation.
		result->position = new Ogre.Vector3();
		result->orientation = new Ogre.Quaternion( 1, 0, 0, 0 );
		result->worldMatrix = new Ogre.Matrix4();
		return result;
	}

	#endregion

	internal static BufferVertex* CopyBufferVertex( BufferVertex* thisPtr, BufferVertex* rval )
	{
		// Copies field by field, using Assign for pos and tex_coord, and returns thisPtr so it
		// behaves like an assignment operator.
		thisPtr->pos.Assign( rval->pos );
		thisPtr->color = rval->color;
		thisPtr->tex_coord.Assign( rval->tex_coord );
		return thisPtr;
	}

	/// <summary>
	/// Method to convert type.
	/// </summary>
	internal static Ogre.Vector2* ToOgre( Ogre.Vector2* result, Vec2 v )
	{
		result->set( v.X, v.Y );
		return result;
	}

	//Entity
	internal static ushort GetEntityMeshLodIndex( HackOgreEntity* thisPtr )
	{
		return thisPtr->mMeshLodIndex;
	}

	#region MovableObject handle

	/// <summary>
	/// Frees the managed handle as FreeMovableHandle does, then deletes the handle struct itself
	/// when bit 0 of flags is set; with flags 0 the memory stays with its owner. The same pointer
	/// value is returned in both cases.
	/// </summary>
	internal static void* ReleaseMovableHandle( NativeMovableHandle* thisPtr, uint flags )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
		if( ( flags & 1u ) != 0u )
			delete( (void*)thisPtr );
		return (void*)thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeMovableHandle* AllocMovableHandle( NativeMovableHandle* thisPtr )
	{
		// Same empty-handle pattern; SetMovableObject attaches the managed object later.
		thisPtr->ptr = GCHandle.ToIntPtr( GCHandle.Alloc( null ) ).ToPointer();
		return thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeMovableHandle( NativeMovableHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeMovableHandle* SetMovableObject( NativeMovableHandle* thisPtr, MovableObject movableObject )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Target = movableObject;
		return thisPtr;
	}

	#endregion

	#region MyOgreSceneManager

	internal static void RenderSceneForCamera( MyOgreSceneManager* thisPtr, Ogre.Camera* camera, Ogre.Viewport* vp, bool includeOverlays )
	{
		//save current camera for using in _renderScene()
		thisPtr->currentCameraRenderScene = camera;
		// The base call runs the native scene render with the camera already stored. The field is
		// not cleared afterwards, so it keeps the last camera rendered.
		thisPtr->base_renderScene( camera, vp, includeOverlays );
	}

	internal static void PostRenderScene( MyOgreSceneManager* thisPtr )
	{
		thisPtr->base_postRenderScene();
	}

	internal static void SetTextureCasterState( MyOgreShadowListener* thisPtr, Ogre.Light* light, Ogre.Camera* camera )
	{
		// Overwrites the previous pair on the SceneManager singleton, so managed code running
		// during the shadow caster pass can read the current light and camera.
		SceneManager.Instance.textureCasterCurrentLight = light;
		SceneManager.Instance.textureCasterCurrentCamera = camera;
	}

	internal static void UpdateSceneGraphFromOgre( MyOgreSceneManager* thisPtr, Ogre.Camera* camera )
	{
		// PrepareSceneGraphUpdate runs first, then the managed scene manager updates its graph for
		// this camera.
		PrepareSceneGraphUpdate();
		SceneManager.Instance._updateSceneGraphFromOgre( camera );
	}

	internal static void FindVisibleObjects( MyOgreSceneManager* thisPtr, Ogre.Camera* camera, Ogre.VisibleObjectsBoundsInfo* visibleBounds, bool onlyShadowCasters )
	{
		// The search for visible objects is done entirely by the managed scene manager.
		SceneManager.Instance._findVisibleObjectsFromOgre( camera, onlyShadowCasters );
	}

	internal static void RenderSingleObject( MyOgreSceneManager* thisPtr, Ogre.Renderable* rend, Ogre.Pass* pass, bool doLightIteration, std.NativeLightList* manualLightList )
	{
		// The managed hook runs before the native base render of the same object, with the same
		// arguments.
		SceneManager.Instance.renderSingleObject( rend, pass, doLightIteration, manualLightList );
		thisPtr->MyOgreSceneManager_RenderSingleObject_base( rend, pass, doLightIteration, manualLightList );
	}

	#endregion

	#region OgreVirtualFileDataStreamByteIO

	internal static uint ReadStreamData( OgreVirtualDataStream* thisPtr, void* buf, uint count )
	{
		// archivePtr holds a GCHandle whose target is the managed stream. Reads at most count
		// bytes into the native buffer and returns how many were actually read.
		VirtualFileStream vfs = (VirtualFileStream)( (GCHandle)new IntPtr( thisPtr->archivePtr ) ).Target;
		return (uint)vfs.ReadUnmanaged( (IntPtr)buf, (int)count );
	}

	internal static void SkipStreamBytes( OgreVirtualDataStream* thisPtr, int count )
	{
		System.IO.Stream stream = (System.IO.Stream)( (GCHandle)new IntPtr( thisPtr->archivePtr ) ).Target;
		// Seek is relative to the current position, so a negative count moves backwards.
		stream.Seek( count, System.IO.SeekOrigin.Current );
	}

	internal static void SeekStreamPosition( OgreVirtualDataStream* thisPtr, uint pos )
	{
		System.IO.Stream stream = (System.IO.Stream)( (GCHandle)new IntPtr( thisPtr->archivePtr ) ).Target;
		// Seek is absolute from the start of the stream.
		stream.Seek( pos, System.IO.SeekOrigin.Begin );
	}

	internal static uint GetStreamPosition( OgreVirtualDataStream* thisPtr )
	{
		System.IO.Stream stream = (System.IO.Stream)( (GCHandle)new IntPtr( thisPtr->archivePtr ) ).Target;
		return (uint)stream.Position;
	}

	internal static bool IsStreamAtEnd( OgreVirtualDataStream* thisPtr )
	{
		VirtualFileStream vfs = (VirtualFileStream)( (GCHandle)new IntPtr( thisPtr->archivePtr ) ).Target;
		// The stream counts as ended once position reaches or passes its length, so an empty
		// stream is at its end immediately.
		return vfs.Position >= vfs.Length;
	}

	internal static void CloseStream( OgreVirtualDataStream* thisPtr )
	{
		GCHandle handle = (GCHandle)new IntPtr( thisPtr->archivePtr );
		// Closes only while a target is still attached, then clears the target so a repeated close
		// does nothing; the handle itself stays allocated.
		if( handle.Target != null )
		{
			System.IO.Stream stream = (System.IO.Stream)( handle.Target );
			stream.Close();
			GCHandle handle2 = (GCHandle)new IntPtr( thisPtr->archivePtr );
			handle2.Target = null;
		}
	}
	#endregion

	#region OgreVirtualArchiveByteIO

	internal static bool IsArchiveReadOnly( OgreVirtualArchive* thisPtr )
	{
		// Reports the archive as writable.
		return false;
	}

	internal static void OnArchiveLoaded( OgreVirtualArchive* thisPtr )
	{
	}

	internal static void OnArchiveUnloaded( OgreVirtualArchive* thisPtr )
	{
	}

	internal static bool ArchiveFileExists( OgreVirtualArchive* thisPtr, std.NativeString* filename )
	{
		string name = new string( filename->c_str() );
		// Existence is decided by VirtualFile.Exists, so it follows the engine's virtual file
		// system.
		return VirtualFile.Exists( name );
	}
	#endregion

	#region VirtualFileStream handle

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeStreamHandle* AllocStreamHandle( NativeStreamHandle* thisPtr )
	{
		// Same empty-handle pattern; SetStreamTarget attaches the VirtualFileStream that the
		// stream callbacks read through archivePtr.
		thisPtr->ptr = GCHandle.ToIntPtr( GCHandle.Alloc( null ) ).ToPointer();
		return thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeStreamHandle( NativeStreamHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeStreamHandle* SetStreamTarget( NativeStreamHandle* thisPtr, VirtualFileStream stream )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Target = stream;
		return thisPtr;
	}

	#endregion

	#region HackOgreParticleSystem

	/// <summary>
	/// Both getters return addresses of fields inside the native particle system, not copies.
	/// </summary>
	internal static std.NativeParticleEmitterList* GetParticleEmitterList( HackOgreParticleSystem* thisPtr )
	{
		return &thisPtr->EmittersList;
	}

	internal static std.NativeParticleAffectorList* GetParticleAffectorList( HackOgreParticleSystem* thisPtr )
	{
		return &thisPtr->AffectorsSet;
	}

	#endregion

	#region MyOgreShadowListener

	internal static void OnShadowTexturesConfigured( MyOgreShadowListener* thisPtr, uint numberOfShadowTextures )
	{
	}

	internal static void OnShadowTextureCasterSetup( MyOgreShadowListener* thisPtr, Ogre.Light* light, Ogre.Frustum* frustum )
	{
	}

	internal static bool ShouldSkipShadowLights( MyOgreShadowListener* thisPtr, std.NativeLightList* lightList )
	{
		// Always answers false.
		return false;
	}

	#endregion

	#region MyLogListener
	internal static void ForwardOgreLogMessage( MyLogListener* thisPtr, std.NativeString* message, Ogre.LogMessageLevel lml, bool maskDebug, std.NativeString* logName )
	{
		// Nothing is logged or raised unless enableInternalLogMessages is set.
		if( RendererWorld.Instance.enableInternalLogMessages )
		{
			string plainText = new string( message->c_str() );

			// fatalAppSkip stops the invisible log write when the message already went to Warning
			// or Fatal; backMessageWasProcessed stops a second DoInternalLogMessage event for the
			// same message.
			bool fatalAppSkip = false;
			bool backMessageWasProcessed = false;

			string fullText = "OGRE: " + plainText;

			// A message counts as an error when its level is critical or its text contains "Error"
			// (case-sensitive); the added prefix cannot contribute that word.
			if( lml == Ogre.LogMessageLevel.LML_CRITICAL || fullText.Contains( "Error" ) )
			{
				string text = new string( message->c_str() );
				const string ogreExceptionBegin = "OGRE EXCEPTION(";
				const string exceptionEnd = "): ";

				//убрать не несущую информации началочную часть OGRE EXCEPTION(...)
				if( text.Contains( ogreExceptionBegin ) && text.Contains( exceptionEnd ) )
				{
					// Keeps everything after the first "): ", e.g. "OGRE
					// EXCEPTION(6:FileNotFound): Cannot open x" becomes "Cannot open x".
					int startIndex = text.IndexOf( exceptionEnd ) + exceptionEnd.Length;
					text = text.Substring( startIndex );
				}

				// invisibleInternalLogMessages suppresses the visible reporting below, but the
				// event further down still fires.
				if( !RendererWorld.Instance.invisibleInternalLogMessages )
				{
					// Before resources are initialized, errors are collected in
					// resourceInitializationErrors instead of being logged.
					if( !RendererWorld.Instance.resourcesInitialized )
						RendererWorld.Instance.resourceInitializationErrors.Add( text );
					else
					{
						// After initialization, missing-resource messages are not escalated and
						// fall through to the invisible log.
						if( !text.Contains( "Cannot locate resource " ) )
						{
							// Errors become warnings once rendererAdditionInitialized is set and
							// are fatal otherwise; either way fatalAppSkip is set.
							if( RendererWorld.Instance.rendererAdditionInitialized || !RendererWorld.Instance.resourcesInitialized )
								Log.Warning( text );
							else
								Log.Fatal( text );
							fatalAppSkip = true;
						}
					}
				}

				//raise event
				RendererWorld.Instance.DoInternalLogMessage( text );

				backMessageWasProcessed = true;
			}

			// Non-error messages and errors that were not escalated go to the invisible log with
			// the prefix. The event gets fullText only when the error branch has not already
			// raised it.
			if( !fatalAppSkip )
			{
				//all events to the log
				Log.InvisibleInfo( fullText );

				if( !backMessageWasProcessed )
					RendererWorld.Instance.DoInternalLogMessage( fullText );
			}
		}
	}

	internal static void UnregisterLogListener( MyLogListener* thisPtr )
	{
		// Casts to the native base listener type and runs its destructor helper; the two
		// Unregister methods below do the same for their own listener types.
		OgreLoglistenerDestructor( (Ogre.LogListener*)thisPtr );
	}

	#endregion

	internal static void UnregisterShadowListener( MyOgreShadowListener* thisPtr )
	{
		OgreShadowlistenerDestructor( (Ogre.ShadowListener*)thisPtr );
	}

	#region HackOgreCompositorChain
	internal static std.NativeCompositorChainList* GetCompositorChainList( HackOgreCompositorChain* thisPtr )
	{
		return &thisPtr->Pairs;
	}
	#endregion

	/// <summary>
	/// Reads back the listener set by SetRenderQueueListener; returns null before one is set.
	/// </summary>
	internal static RenderQueueListener GetRenderQueueListener( NativeListenerHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		return (RenderQueueListener)handle.Target;
	}

	#region OgreRenderSystemListener

	internal static void ForwardRenderSystemEvent( OgreRenderSystemListener* thisPtr, std.NativeString* eventName, std.NativeNameValueList* parameters )
	{
		// Only the event name is passed on to RenderSystem.DoEvent.
		string name = new string( eventName->c_str() );
		RenderSystem.Instance.DoEvent( name );
	}

	internal static void UnregisterRenderSystemListener( OgreRenderSystemListener* thisPtr )
	{
		OgreRenderSystemlistenerDestructor( (Ogre.RenderSystem.Listener*)thisPtr );
	}

	#endregion

	/// <summary>
	/// Reads decimal digits from the start and stops at the first non-digit, e.g. "1600 pro" gives
	/// 1600; an empty string or a non-digit first character gives 0.
	/// </summary>
	internal static int ParseLeadingNumber( string text )
	{
		int ret = 0;
		for( int i = 0; i < text.Length; i++ )
		{
			char c = text[ i ];
			if( c < '0' || c > '9' )
				break;
			ret = ret * 10 + c - '0';
		}
		return ret;
	}

	/// <summary>
	/// Lowercases the description and checks three keywords in a fixed order; only the first
	/// keyword found is analysed, even if a later one also appears. Each keyword branch returns its
	/// own unknown value when no rule matches, and Unknown is returned when no keyword appears.
	/// </summary>
	internal static GPUCodeNames DetectGpuCodeName( string gpuDescription )
	{
		int findPos;

		//Radeon
		string check = gpuDescription.ToLower();
		findPos = check.IndexOf( "radeon" );
		if( findPos != -1 )
		{
			// Steps over the six keyword characters and any spaces that follow.
			findPos += 6;
			while( findPos < check.Length && check[ findPos ] == ' ' )
			{
				findPos++;
				if( findPos >= check.Length )
					break;
			}

			if( findPos < check.Length )
			{
				//Radeon X1xxx
				if( check[ findPos ] == 'x' )
				{
					// An 'x' selects the X-number rules: " x1600" parses 1600, which falls in the
					// 1000–1999 band. Numbers outside 300–2999 give this branch's unknown value.
					findPos++;
					if( findPos < check.Length )
					{
						int value = ParseLeadingNumber( check.Substring( findPos ) );
						if( value >= 300 && value < 700 )
							return GPUCodeNames.Radeon_R300;
						else if( value >= 700 && value < 1000 )
							return GPUCodeNames.Radeon_R400;
						else if( value >= 1000 && value < 2000 )
							return GPUCodeNames.Radeon_R500;
						else if( value >= 2000 && value < 3000 )
							return GPUCodeNames.Radeon_R600;
					}
				}

				//Radeon [M]#### (keep this check after "X1xxx")
				else if( check[ findPos ] >= '0' && check[ findPos ] <= '9' )
				{
					//get number

					int value = ParseLeadingNumber( check.Substring( findPos ) );
					// Without the 'x', a four-digit number is chosen by thousands: the 7000s,
					// 8000s and 9000s each map to a code, e.g. "9600" lands in 9000–9999.
					if( value >= 7000 && value < 8000 )
						return GPUCodeNames.Radeon_R100;
					else if( value >= 8000 && value < 9000 )
						return GPUCodeNames.Radeon_R200;
					else if( value >= 9000 && value < 10000 )
						return GPUCodeNames.Radeon_R300;
				}
			}

			return GPUCodeNames.Radeon_Unknown;
		}

		//GeForce
		findPos = check.IndexOf( "geforce" );
		if( findPos != -1 )
		{
			// Steps over the seven keyword characters and any spaces that follow.
			findPos += 7;
			while( findPos < check.Length && check[ findPos ] == ' ' )
			{
				findPos++;
				if( findPos >= check.Length )
					break;
			}

			//GeForce FX and Quadro FX cards
			if( findPos + 1 < check.Length && check.Substring( findPos, 2 ) == "fx" )
			{
				// After "fx", spaces and an optional "go", a number in 5000–5999 such as "fx 5200"
				// returns at once. Other numbers fall through to the checks below, with findPos
				// still past the "fx" part.
				findPos += 2;
				while( findPos < check.Length && check[ findPos ] == ' ' )
				{
					findPos++;
					if( findPos >= check.Length )
						break;
				}

				//mobile FX
				if( findPos + 1 < check.Length && check.Substring( findPos, 2 ) == "go" )
				{
					findPos += 2;
					while( findPos < check.Length && check[ findPos ] == ' ' )
					{
						findPos++;
						if( findPos >= check.Length )
							break;
					}
				}

				if( findPos < check.Length )
				{
					int fxVlue = ParseLeadingNumber( check.Substring( findPos ) );
					if( fxVlue >= 5000 && fxVlue < 6000 )
						return GPUCodeNames.GeForce_NV30;
				}
			}

			//handle "go" mobile handicap
			if( findPos + 1 < check.Length && check.Substring( findPos, 2 ) == "go" )
			{
				// A "go" prefix is skipped so the same series rules apply to the number after it.
				findPos += 2;
				while( findPos < check.Length && check[ findPos ] == ' ' )
				{
					findPos++;
					if( findPos >= check.Length )
						break;
				}
			}

			//GPU series
			if( findPos < check.Length && check[ findPos ] >= '0' && check[ findPos ] <= '9' )
			{
				// "6800 gt" parses 6800 and reaches the 6000–6999 band below. The one-digit series
				// 2, 3 and 4 are handled in the switch, and 4 also depends on the letters that
				// follow it.
				int gpuSeries = ParseLeadingNumber( check.Substring( findPos ) );
				switch( gpuSeries )
				{
				case 2:
					//GTS 2000 series
					return GPUCodeNames.GeForce_NV10;
				case 3:
					//GTS 3000 series
					return GPUCodeNames.GeForce_NV20;
				case 4:
					//GTS 4000 series, there are a MX and Ti differences, attention to MX in switch
					{
						// Steps over the single series digit, skips spaces and compares the next
						// two letters; newPos < Length ensures two characters remain for
						// Substring. "mx" and any other text give the same code, and "ti" gives
						// the next one.
						findPos++;
						while( findPos < check.Length && check[ findPos ] == ' ' )
						{
							findPos++;
							if( findPos >= check.Length )
								break;
						}

						//MX is GeForce2
						//Ti is GeForce3
						//otherwise (GTS 4000) is GeForce4
						int newPos = findPos + 1;
						if( newPos < check.Length &&
							check.Substring( findPos, 2 ) == "mx" )
						{
							return GPUCodeNames.GeForce_NV10;
						}
						else if( newPos < check.Length &&
								 check.Substring( findPos, 2 ) == "ti" )
						{
							return GPUCodeNames.GeForce_NV20;
						}
						else
							return GPUCodeNames.GeForce_NV10;
					}
				}

				// Series numbers that match no case or band, e.g. 9800, end at this branch's
				// unknown value.
				if( gpuSeries >= 6000 && gpuSeries < 7000 )
				{
					//GPU_GEFORCE_6_SERIES
					return GPUCodeNames.GeForce_NV40;
				}
				if( gpuSeries >= 7000 && gpuSeries < 8000 )
				{
					//GPU_GEFORCE_7_SERIES
					return GPUCodeNames.GeForce_G70;
				}
				if( gpuSeries >= 8000 && gpuSeries < 9000 )
				{
					//GPU_GEFORCE_8_SERIES
					return GPUCodeNames.GeForce_G80;
				}
			}

			return GPUCodeNames.GeForce_Unknown;
		}

		//Quadro
		{
			const string strQuadro = "quadro";
			findPos = check.IndexOf( strQuadro );
			if( findPos != -1 )
			{
				// Only the exact model numbers listed after "fx" are recognised, e.g. "fx 3500"
				// gives the third group. Anything else returns the same unknown value as the
				// second keyword.
				findPos += strQuadro.Length;
				while( findPos < check.Length && check[ findPos ] == ' ' )
				{
					findPos++;
					if( findPos >= check.Length )
						break;
				}

				//GeForce FX and Quadro FX cards
				if( findPos + 1 < check.Length && check.Substring( findPos, 2 ) == "fx" )
				{
					findPos += 2;
					while( findPos < check.Length && check[ findPos ] == ' ' )
					{
						findPos++;
						if( findPos >= check.Length )
							break;
					}

					if( findPos < check.Length )
					{
						int fxVlue = ParseLeadingNumber( check.Substring( findPos ) );

						if( fxVlue == 500 || fxVlue == 1000 || fxVlue == 2000 )
							return GPUCodeNames.GeForce_NV30;
						if( fxVlue == 540 || fxVlue == 1400 || fxVlue == 3400 || fxVlue == 4000 || fxVlue == 4400 )
							return GPUCodeNames.GeForce_NV40;
						if( fxVlue == 1500 || fxVlue == 3500 || fxVlue == 4500 || fxVlue == 5500 )
							return GPUCodeNames.GeForce_G70;
						if( fxVlue == 4600 || fxVlue == 5600 )
							return GPUCodeNames.GeForce_G80;
					}
				}

				return GPUCodeNames.GeForce_Unknown;
			}
		}

		//Unknown
		return GPUCodeNames.Unknown;
	}

	#region WrapperRenderTargetListener

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeRenderTargetHandle* AllocRenderTargetHandle( NativeRenderTargetHandle* thisPtr )
	{
		// Same empty-handle pattern; SetRenderTargetListener attaches the managed listener.
		thisPtr->ptr = GCHandle.ToIntPtr( GCHandle.Alloc( null ) ).ToPointer();
		return thisPtr;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static void FreeRenderTargetHandle( NativeRenderTargetHandle* thisPtr )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		thisPtr->ptr = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static NativeRenderTargetHandle* SetRenderTargetListener( NativeRenderTargetHandle* thisPtr, RenderTargetListener listener )
	{
		IntPtr pointer = new IntPtr( thisPtr->ptr );
		GCHandle handle = (GCHandle)pointer;
		handle.Target = listener;
		return thisPtr;
	}

	internal static void ForwardPreRenderTargetUpdate( WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetEvent* evt )
	{
		RenderTargetEvent renderTargetEvent = new RenderTargetEvent();
		// The native source pointer is the key for looking up the managed render target in
		// renderTargets, and the target of owner's GCHandle is the listener that receives the
		// event.
		renderTargetEvent.source = RendererWorld.Instance.renderTargets[ new IntPtr( evt->source ) ];
		( (RenderTargetListener)( (GCHandle)new IntPtr( thisPtr->owner ) ).Target ).OnPreRenderTargetUpdate( renderTargetEvent );
	}
	#endregion
}
