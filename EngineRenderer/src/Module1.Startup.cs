/*
 * Static helpers that connect managed code to the native renderer and handle the module's startup
 * and shutdown bookkeeping. Native listeners and movable objects store a GCHandle in a pointer
 * field; dispatch methods cast it back to the managed object and forward the event. Struct
 * accessors hand out the addresses of fields in native renderables. Startup runs through
 * InitializeNative, which stores a failure message in a handle, raises activeDomainCount and
 * initializes the module; HandleUnloadException and OnAppDomainUnload lower that count, and only
 * the caller that reaches zero uninitializes the default domain.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementation;
using Engine.Renderer;

internal partial class Module1
{
	/// <summary>
	/// The attribute keeps the static at one address for the domain's lifetime, so native code can
	/// hold a pointer to it. This field is a 0/1 flag that OnAppDomainUnload sets atomically so
	/// unload work runs once.
	/// </summary>
	[FixedAddressValueType]
	internal static int shutdownSignaled;

	[FixedAddressValueType]
	internal static Progress.State progressStateA;

	[FixedAddressValueType]
	internal static bool initialized;

	[FixedAddressValueType]
	internal static Progress.State progressStateB;

	/// <summary>
	/// OnAppDomainUnload does nothing while this is zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitRegistered;

	[FixedAddressValueType]
	internal static Progress.State progressStateC;

	[FixedAddressValueType]
	internal static Progress.State progressStateD;

	/// <summary>
	/// Set to 32 when _initatexit_app_domain allocates the domain exit list.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Begin and end of the domain exit list; the list is empty when they are equal.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool IsNullHandle(Ogre.NativeMaterialRef* reference)
	{
		// The material reference is dereferenced without a check, and the result is true only when
		// its inner pointer is null.
		return reference->pointer == null;
	}

	public static unsafe Ogre.Material* GetMaterial(Ogre.NativeMaterialRef* reference)
	{
		return reference->pointer;
	}

	public static unsafe Ogre.Technique* GetTechnique(Ogre.Material* material, ushort index)
	{
		return material->getTechnique(index);
	}

	public static unsafe std.NativeOperationRef* GetRenderOperationHandle(Ogre.Renderable* renderable)
	{
		return Ogre.OgreNative.GetRenderOperationHandle(renderable);
	}

	public static void LogError(string message, Exception exception)
	{
		// Message and exception text are joined with no separator; all three log helpers log at
		// fatal level.
		Engine.Log.Fatal(exception != null ? message + exception.Message : message);
	}

	public static void LogMessage(string message)
	{
		Engine.Log.Fatal(message);
	}

	public static void LogInnerError(Exception exception, Exception innerException)
	{
		// The outer and inner messages are separated by a newline when an inner exception is
		// given.
		Engine.Log.Fatal(innerException != null ? exception.Message + "\n" + innerException.Message : exception.Message);
	}

	public static void RegisterUnloadHandler(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
	}

	public static void _cexit()
	{
	}

	internal unsafe static void DispatchPostRenderTargetUpdate(WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetEvent* evt)
	{
		IntPtr ownerPointer;
		IntPtr sourcePointer;
		RenderTargetEvent renderTargetEvent = default(RenderTargetEvent);
		sourcePointer = new IntPtr(evt->source);
		// The native source pointer is looked up in the renderer world's render target table to
		// get the managed wrapper.
		renderTargetEvent.source = RendererWorld.Instance.renderTargets[sourcePointer];
		// The owner field of the native listener holds a GCHandle to the managed listener;
		// the handle must stay allocated for as long as the native object can raise events.
		ownerPointer = new IntPtr(thisPtr->owner);
		GCHandle handle = (GCHandle)ownerPointer;
		((RenderTargetListener)handle.Target).OnPostRenderTargetUpdate(renderTargetEvent);
	}

	internal unsafe static void DispatchPreViewportUpdate(WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr ownerPointer;
		IntPtr sourcePointer;
		RenderTargetViewportEvent viewportEvent = default(RenderTargetViewportEvent);
		sourcePointer = new IntPtr(evt->source);
		// Viewport events resolve their source through the viewports table in the same way.
		viewportEvent.source = RendererWorld.Instance.viewports[sourcePointer];
		ownerPointer = new IntPtr(thisPtr->owner);
		GCHandle handle = (GCHandle)ownerPointer;
		((RenderTargetListener)handle.Target).OnPreViewportUpdate(viewportEvent);
	}

	internal unsafe static void DispatchPostViewportUpdate(WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr ownerPointer;
		IntPtr sourcePointer;
		RenderTargetViewportEvent viewportEvent = default(RenderTargetViewportEvent);
		sourcePointer = new IntPtr(evt->source);
		viewportEvent.source = RendererWorld.Instance.viewports[sourcePointer];
		ownerPointer = new IntPtr(thisPtr->owner);
		GCHandle handle = (GCHandle)ownerPointer;
		((RenderTargetListener)handle.Target).OnPostViewportUpdate(viewportEvent);
	}

	internal unsafe static void DispatchViewportAdded(WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr ownerPointer;
		IntPtr sourcePointer;
		RenderTargetViewportEvent viewportEvent = default(RenderTargetViewportEvent);
		sourcePointer = new IntPtr(evt->source);
		viewportEvent.source = RendererWorld.Instance.viewports[sourcePointer];
		ownerPointer = new IntPtr(thisPtr->owner);
		GCHandle handle = (GCHandle)ownerPointer;
		((RenderTargetListener)handle.Target).OnViewportAdded(viewportEvent);
	}

	internal unsafe static void DispatchViewportRemoved(WrapperRenderTargetListener* thisPtr, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr ownerPointer;
		IntPtr sourcePointer;
		RenderTargetViewportEvent viewportEvent = default(RenderTargetViewportEvent);
		sourcePointer = new IntPtr(evt->source);
		viewportEvent.source = RendererWorld.Instance.viewports[sourcePointer];
		ownerPointer = new IntPtr(thisPtr->owner);
		GCHandle handle = (GCHandle)ownerPointer;
		((RenderTargetListener)handle.Target).OnViewportRemoved(viewportEvent);
	}

	internal unsafe static RenderTargetListener GetRenderTargetListener(NativeRenderTargetHandle* thisPtr)
	{
		IntPtr pointer = new IntPtr(thisPtr->ptr);
		// The pointer field holds a GCHandle, so the explicit cast recovers it and Target gives
		// the managed listener.
		GCHandle handle = (GCHandle)pointer;
		return (RenderTargetListener)handle.Target;
	}

	/// <summary>
	/// Writes straight into the native window's full-screen flag.
	/// </summary>
	internal unsafe static void SetFullScreen(HackOgreRenderWindow* thisPtr, [MarshalAs(UnmanagedType.U1)] bool fullScreen)
	{
		thisPtr->target.isFullScreen = fullScreen;
	}

	internal unsafe static Ogre.AxisAlignedBox* GetBoundingBoxPtr(OgreDummyMovableObject* thisPtr)
	{
		// The box lives at a fixed byte offset in the native object, so this offset must match the
		// native layout.
		return (Ogre.AxisAlignedBox*)((IntPtr)thisPtr + 192);
	}

	internal unsafe static float GetBoundingRadius(OgreDummyMovableObject* thisPtr)
	{
		// The radius float is read from a second fixed offset in the same layout.
		return *(float*)((IntPtr)thisPtr + 224);
	}

	internal unsafe static void UpdateRenderQueue(OgreDummyMovableObject* thisPtr, Ogre.RenderQueue* queue)
	{
	}

	internal unsafe static MovableObject GetMovableObject(NativeMovableHandle* thisPtr)
	{
		IntPtr pointer = new IntPtr(thisPtr->ptr);
		GCHandle handle = (GCHandle)pointer;
		return (MovableObject)handle.Target;
	}

	internal unsafe static Ogre.MaterialPtr* GetMaterialPtr(OgreStaticMeshObjectRenderable* thisPtr)
	{
		// Returns the field's address, not a copy, so writes through it change the renderable.
		return &thisPtr->material;
	}

	/// <summary>
	/// Returns null when the material reference is null; otherwise a forced technique wins, and
	/// only if there is none is technique 0 of the material used.
	/// </summary>
	internal unsafe static Ogre.Technique* GetTechniquePtr(OgreStaticMeshObjectRenderable* thisPtr)
	{
		Ogre.MaterialPtr* material = &thisPtr->material;
		if (!Module1.IsNullHandle((Ogre.NativeMaterialRef*)material))
		{
			if (thisPtr->forceTechniqueObject != null)
			{
				return thisPtr->forceTechniqueObject;
			}
			return Module1.GetTechnique(Module1.GetMaterial((Ogre.NativeMaterialRef*)material), 0);
		}
		return null;
	}

	/// <summary>
	/// Copies the vertex data, index data and operation type fields from the renderable and turns
	/// on the use of indexes.
	/// </summary>
	internal unsafe static void FillRenderOperation(OgreStaticMeshObjectRenderable* thisPtr, Ogre.RenderOperation* op)
	{
		op->useIndexes = true;
		op->operationType = thisPtr->operationType;
		op->vertexData = thisPtr->vertexDataObject;
		op->indexData = thisPtr->indexDataObject;
	}

	internal unsafe static Ogre.Quaternion* GetOrientationPtr(OgreStaticMeshObjectRenderable* thisPtr)
	{
		return &thisPtr->orientation;
	}

	internal unsafe static Ogre.Vector3* GetPositionPtr(OgreStaticMeshObjectRenderable* thisPtr)
	{
		return &thisPtr->position;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsCastShadowsFlag(OgreStaticMeshObjectRenderable* thisPtr)
	{
		return thisPtr->castShadows;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUseStaticLightingFlag(OgreStaticMeshObjectRenderable* thisPtr)
	{
		return thisPtr->useStaticLighting;
	}

	/// <summary>
	/// A cached operation pointer is preferred; null falls back to the native lookup.
	/// </summary>
	internal unsafe static std.NativeOperationRef* GetRenderableHandle(OgreStaticMeshObjectRenderable* thisPtr)
	{
		if (thisPtr->operationRef != null)
		{
			return thisPtr->operationRef;
		}
		return Module1.GetRenderOperationHandle((Ogre.Renderable*)thisPtr);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSet()
	{
		int result;
		// uint.MaxValue marks the reason as not set.
		if (Module1.__native_dllmain_reason == uint.MaxValue)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		// 1 and 0 follow the Windows DllMain values for process attach and process detach.
		return Module1.__native_dllmain_reason == 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return Module1.__native_dllmain_reason == 0u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsVcclritReasonSet()
	{
		int result;
		if (Module1.__native_vcclrit_reason == uint.MaxValue)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsOutsideDllLifecycle()
	{
		// True when the reason is unset, when the vcclrit reason is set, or when the reason is
		// neither attach nor detach. For example, reason 2 with vcclrit unset gives true, and
		// reason 1 with vcclrit unset gives false.
		if (Module1.__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (Module1.__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return Module1.__native_dllmain_reason != 1u && Module1.__native_dllmain_reason != 0u;
	}

	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		int result;
		// Needs work when the native start is pending and its stage is not done, or when the
		// process start is pending, its stage is not done and startup is still uninitialized.
		if ((Module1.IsNativeStartPending() && !Module1.nativeStageDone) || (Module1.IsProcessStartPending() && !Module1.processStageDone && Module1.__native_startup_state == __enative_startup_state.__uninitialized))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStartupComplete()
	{
		return Module1.startupComplete;
	}

	internal static void ResetExitRegistration()
	{
		// Each reset helper below writes one field back to its start value and leaves the others
		// alone.
		Module1.exitRegistered = 0;
	}

	internal static void ResetShutdownSignal()
	{
		Module1.shutdownSignaled = 0;
	}

	internal static void ClearInitialized()
	{
		Module1.initialized = false;
	}

	internal static void ResetProgressStateC()
	{
		Module1.progressStateC = Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateB()
	{
		Module1.progressStateB = Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateD()
	{
		Module1.progressStateD = Progress.State.Uninitialized;
	}

	internal static void ResetProgressStateA()
	{
		Module1.progressStateA = Progress.State.Uninitialized;
	}

	internal unsafe static void OnDefaultAppDomainInitFailed(LanguageSupport* languageSupport)
	{
		// The message is stored before the step it describes, so a failure in that step can be
		// reported with it by reading the handle back.
		Module1.SetHandleTarget((NativeStringHandle*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.InitializeDefaultDomain();
	}

	[DebuggerStepThrough]
	internal unsafe static void OnUnloadRegistrationFailed(LanguageSupport* languageSupport)
	{
		Module1.SetHandleTarget((NativeStringHandle*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterUnloadHandler(new EventHandler(Module1.OnAppDomainUnload));
	}

	internal static void RunAppExitCallback()
	{
		Module1._app_exit_callback();
	}

	internal unsafe static int OnProcessExit(void* cookie)
	{
		// Runs the exit callback and clears the native stage flag. Only when this module owned
		// process startup does it also run _cexit and reset the startup state.
		Module1._exit_callback();
		Module1.nativeStageDone = false;
		if (Module1.processStartupOwned)
		{
			Module1._cexit();
			Module1.__native_startup_state = __enative_startup_state.__uninitialized;
			Module1.processStartupOwned = false;
		}
		Module1.processStageDone = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnAppDomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange returns the old value, so of two unload calls the first sees 0 and
		// proceeds, and the second sees 1 and returns.
		if (exitRegistered != 0 && Interlocked.Exchange(ref Module1.shutdownSignaled, 1) == 0)
		{
			// The app exit callback runs for every domain, but only the one that brings the count
			// to zero uninitializes the default domain.
			bool isLastDomain = Interlocked.Decrement(ref activeDomainCount) == 0;
			Module1._app_exit_callback();
			if (isLastDomain)
			{
				Module1.UninitializeDefaultDomain();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void HandleUnloadException(LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			// Undoes the increment made in InitializeNative. Errors thrown during this cleanup are
			// logged together with the exception that caused it.
			bool isLastDomain = Interlocked.Decrement(ref Module1.activeDomainCount) == 0;
			Module1.RunAppExitCallback();
			if (isLastDomain)
			{
				Module1.UninitializeDefaultDomain();
			}
		}
		catch (Exception data)
		{
			Module1.LogInnerError(innerException, data);
		}
		catch
		{
			Module1.LogInnerError(innerException, null);
		}
	}

	/// <summary>
	/// The increment sits in an empty try's finally so it cannot be interrupted by a thread abort,
	/// and countRaised records whether it happened, so cleanup decrements only a count that was
	/// actually raised.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void InitializeNative(LanguageSupport* languageSupport)
	{
		bool countRaised = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The message is stored before anything can fail, so the catch blocks can log it.
			Module1.SetHandleTarget((NativeStringHandle*)languageSupport, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref activeDomainCount);
				countRaised = true;
			}
			// Module initialization starts only after the count has been raised, so any failure
			// here has a count to undo.
			Module1.InitializeModule(languageSupport);
		}
		catch (Exception exception)
		{
			if (countRaised)
			{
				Module1.HandleUnloadException(languageSupport, exception);
			}
			// Logs the stored message followed by the exception text.
			Module1.LogError(Module1.GetHandleTarget((NativeStringHandle*)languageSupport), exception);
		}
		catch
		{
			if (countRaised)
			{
				Module1.HandleUnloadException(languageSupport, null);
			}
			Module1.LogError(Module1.GetHandleTarget((NativeStringHandle*)languageSupport), null);
		}
	}

	internal unsafe static LanguageSupport* CreateNativeHandle(LanguageSupport* languageSupport)
	{
		Module1.AllocGCHandle((NativeStringHandle*)languageSupport);
		return languageSupport;
	}

	internal unsafe static void FreeNativeHandle(LanguageSupport* languageSupport)
	{
		Module1.FreeGCHandle((NativeStringHandle*)languageSupport);
	}

	/// <summary>
	/// Allocates an empty GCHandle and stores it in the handle's pointer field.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe NativeStringHandle* AllocGCHandle(NativeStringHandle* thisPtr)
	{
		// GCHandle.Alloc(null) creates a normal handle with no target; SetHandleTarget fills it in
		// later without reallocating.
		IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
		thisPtr->ptr = pointer.ToPointer();
		return thisPtr;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(NativeStringHandle* thisPtr)
	{
		IntPtr pointer = new IntPtr(thisPtr->ptr);
		GCHandle handle = (GCHandle)pointer;
		handle.Free();
		// Clearing the field marks the slot as empty after the handle is released.
		thisPtr->ptr = null;
	}

	[DebuggerStepThrough]
	internal unsafe static NativeStringHandle* SetHandleTarget(NativeStringHandle* thisPtr, string target)
	{
		IntPtr pointer = new IntPtr(thisPtr->ptr);
		GCHandle handle = (GCHandle)pointer;
		// Replaces the handle's target in place and returns the same pointer so calls can be
		// chained.
		handle.Target = target;
		return thisPtr;
	}

	internal unsafe static string GetHandleTarget(NativeStringHandle* thisPtr)
	{
		IntPtr pointer = new IntPtr(thisPtr->ptr);
		GCHandle handle = (GCHandle)pointer;
		return (string)handle.Target;
	}

	internal unsafe static void RegisterAtexitCallback()
	{
		// Registers AppDomainExitCallback on the domain exit list.
		Module1._atexit_m_appdomain(&AppDomainExitCallback);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureExitListInitialized()
	{
		if (!Module1.IsExitListInitialized())
		{
			Module1.InitializeExitList();
		}
		// Checks again after initializing, so the result shows whether initialization succeeded.
		return Module1.IsExitListInitialized();
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int flag = 1;
		int result = 0;
		// Because flag is 1, this compares the result with true. When the list is ready, 128 bytes
		// of unmanaged memory are allocated, begin and end are set equal (empty) and the size is
		// set to 32. Only this case returns 1.
		if (Module1.EnsureExitListInitialized() == (flag != 0))
		{
			IntPtr memory = Marshal.AllocHGlobal(128);
			Module1.exitListBegin = (delegate*<void>*)memory.ToPointer();
			Module1.exitListEnd = Module1.exitListBegin;
			Module1.exitListSize = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		int flag = 1;
		if (Module1.EnsureExitListInitialized() == (flag != 0))
		{
			IntPtr memory = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)memory.ToPointer();
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32u;
		}
		// Unlike _initatexit_m, this returns 1 whether or not the list was set up.
		return 1;
	}

	[DebuggerStepThrough]
	internal unsafe static void SetHandleValue(NativeBoxHandle* thisPtr, object value)
	{
		// The slot is cleared first, then StoreHandleValue writes the value.
		thisPtr->ptr = null;
		Module1.StoreHandleValue(thisPtr, value);
	}

	/// <summary>
	/// A zero slot yields null; otherwise the value that the stored GCHandle refers to.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetHandleValue(NativeBoxHandle* thisPtr)
	{
		if (thisPtr->ptr != null)
		{
			IntPtr pointer = new IntPtr(thisPtr->ptr);
			// The handle's target is cast to ValueType, and the cast throws if the target is a
			// reference type.
			return (ValueType)GCHandle.FromIntPtr(pointer).Target;
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// The handle of the module that defines ThisModule, used to resolve metadata tokens.
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		IntPtr functionPointer;
		RuntimeMethodHandle methodHandle;
		ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
		// The pointer's value is read as a 32-bit metadata token, resolved in this module, and its
		// method's entry point is returned.
		methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
