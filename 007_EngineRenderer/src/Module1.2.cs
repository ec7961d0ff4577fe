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
	[FixedAddressValueType]
	internal static int shutdownSignaled;

	[FixedAddressValueType]
	internal static Progress.State progressStateA;

	[FixedAddressValueType]
	internal static bool initialized;

	[FixedAddressValueType]
	internal static Progress.State progressStateB;

	[FixedAddressValueType]
	internal static int exitRegistered;

	[FixedAddressValueType]
	internal static Progress.State progressStateC;

	[FixedAddressValueType]
	internal static Progress.State progressStateD;

	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "??01Root@@UBE_NI@Z", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool IsNullHandle(Ogre.NativeMaterialRef* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "?getTechnique@Material@Ogre@@UAEPAVTechnique@2@I@Z", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe Ogre.Material* GetMaterial(Ogre.NativeMaterialRef* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "?getTechnique@Material@Ogre@@UBEPBVTechnique@2@I@Z", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe Ogre.Technique* GetTechnique(Ogre.Material* p0, ushort p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "??0Root@@UIE@XZ", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.NativeOperationRef* GetRenderOperationHandle(Ogre.Renderable* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_amsg_exit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void LogError(string p0, Exception p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_amsg_exit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void LogMessage(string p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "__set_unhandled_exception_filter", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void LogInnerError(Exception p0, Exception p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "?ApplicationDomain_DomainUnloadEventHandler@@YAXPA_CPAVAppDomain@System@@P8_WM@UAVExitEventArgs@23@@Z", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterUnloadHandler(EventHandler p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_exit", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	/// <summary>
	/// The first field of the native event is the render target pointer, used as the key into
	/// RendererWorld.Instance.renderTargets; an unregistered target makes the indexer lookup fail.
	/// </summary>
	internal unsafe static void DispatchPostRenderTargetUpdate(WrapperRenderTargetListener* c, Ogre.RenderTargetEvent* evt)
	{
		IntPtr d;
		IntPtr s;
		RenderTargetEvent t = default(RenderTargetEvent);
		s = new IntPtr(*(int*)evt);
		t.source = RendererWorld.Instance.renderTargets[s];
		// The word at offset 4 of the native listener holds a GCHandle to the managed listener;
		// the handle must stay allocated for as long as the native object can raise events.
		d = new IntPtr(*(int*)((IntPtr)c + 4));
		GCHandle v = (GCHandle)d;
		((RenderTargetListener)v.Target).OnPostRenderTargetUpdate(t);
	}

	/// <summary>
	/// Same layout as DispatchPostRenderTargetUpdate, but the event's first field is a viewport
	/// pointer looked up in RendererWorld.Instance.viewports.
	/// </summary>
	internal unsafe static void DispatchPreViewportUpdate(WrapperRenderTargetListener* c, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr d;
		IntPtr s;
		RenderTargetViewportEvent t = default(RenderTargetViewportEvent);
		s = new IntPtr(*(int*)evt);
		t.source = RendererWorld.Instance.viewports[s];
		d = new IntPtr(*(int*)((IntPtr)c + 4));
		GCHandle v = (GCHandle)d;
		((RenderTargetListener)v.Target).OnPreViewportUpdate(t);
	}

	internal unsafe static void DispatchPostViewportUpdate(WrapperRenderTargetListener* c, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr d;
		IntPtr s;
		RenderTargetViewportEvent t = default(RenderTargetViewportEvent);
		s = new IntPtr(*(int*)evt);
		t.source = RendererWorld.Instance.viewports[s];
		d = new IntPtr(*(int*)((IntPtr)c + 4));
		GCHandle v = (GCHandle)d;
		((RenderTargetListener)v.Target).OnPostViewportUpdate(t);
	}

	internal unsafe static void DispatchViewportAdded(WrapperRenderTargetListener* c, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr d;
		IntPtr s;
		RenderTargetViewportEvent t = default(RenderTargetViewportEvent);
		s = new IntPtr(*(int*)evt);
		t.source = RendererWorld.Instance.viewports[s];
		d = new IntPtr(*(int*)((IntPtr)c + 4));
		GCHandle v = (GCHandle)d;
		((RenderTargetListener)v.Target).OnViewportAdded(t);
	}

	internal unsafe static void DispatchViewportRemoved(WrapperRenderTargetListener* c, Ogre.RenderTargetViewportEvent* evt)
	{
		IntPtr d;
		IntPtr s;
		RenderTargetViewportEvent t = default(RenderTargetViewportEvent);
		s = new IntPtr(*(int*)evt);
		t.source = RendererWorld.Instance.viewports[s];
		d = new IntPtr(*(int*)((IntPtr)c + 4));
		GCHandle v = (GCHandle)d;
		((RenderTargetListener)v.Target).OnViewportRemoved(t);
	}

	/// <summary>
	/// The first word of the native handle is a GCHandle; a freed or zero handle makes the cast
	/// throw.
	/// </summary>
	internal unsafe static RenderTargetListener GetRenderTargetListener(NativeRenderTargetHandle* c)
	{
		IntPtr d = new IntPtr(*(int*)c);
		GCHandle s = (GCHandle)d;
		return (RenderTargetListener)s.Target;
	}

	/// <summary>
	/// Writes straight into the native window at byte offset 132, so it depends on that exact
	/// native object layout.
	/// </summary>
	internal unsafe static void SetFullScreen(HackOgreRenderWindow* c, [MarshalAs(UnmanagedType.U1)] bool fullScreen)
	{
		*(bool*)((IntPtr)c + 132) = fullScreen;
	}

	/// <summary>
	/// Returns an interior pointer, not a copy; it is valid only while the native object lives.
	/// </summary>
	internal unsafe static Ogre.AxisAlignedBox* GetBoundingBoxPtr(OgreDummyMovableObject* c)
	{
		return (Ogre.AxisAlignedBox*)((IntPtr)c + 192);
	}

	internal unsafe static float GetBoundingRadius(OgreDummyMovableObject* c)
	{
		return *(float*)((IntPtr)c + 224);
	}

	/// <summary>
	/// Intentionally adds nothing to the render queue.
	/// </summary>
	internal unsafe static void UpdateRenderQueue(OgreDummyMovableObject* c, Ogre.RenderQueue* queue)
	{
	}

	internal unsafe static MovableObject GetMovableObject(NativeMovableHandle* c)
	{
		IntPtr d = new IntPtr(*(int*)c);
		GCHandle s = (GCHandle)d;
		return (MovableObject)s.Target;
	}

	internal unsafe static Ogre.MaterialPtr* GetMaterialPtr(OgreStaticMeshObjectRenderable* c)
	{
		return (Ogre.MaterialPtr*)((IntPtr)c + 32);
	}

	/// <summary>
	/// Returns null when the material reference at offset 32 is null; otherwise a cached technique
	/// at offset 44 wins, and only if it is zero is technique 0 of the material used.
	/// </summary>
	internal unsafe static Ogre.Technique* GetTechniquePtr(OgreStaticMeshObjectRenderable* c)
	{
		uint d;
		OgreStaticMeshObjectRenderable* s = (OgreStaticMeshObjectRenderable*)((IntPtr)c + 32);
		if (!Module1.IsNullHandle((Ogre.NativeMaterialRef*)s))
		{
			d = (uint)(*(int*)((IntPtr)c + 44));
			if (d != 0u)
			{
				return (Ogre.Technique*)d;
			}
			return Module1.GetTechnique(Module1.GetMaterial((Ogre.NativeMaterialRef*)s), 0);
		}
		return null;
	}

	/// <summary>
	/// Copies the vertex data, index data and operation type fields from the renderable and sets
	/// the byte at offset 8 to 1; the four offsets must match the native RenderOperation layout.
	/// </summary>
	internal unsafe static void FillRenderOperation(OgreStaticMeshObjectRenderable* c, Ogre.RenderOperation* op)
	{
		*(sbyte*)((IntPtr)op + 8) = 1;
		*(int*)((IntPtr)op + 4) = *(int*)((IntPtr)c + 176);
		*(int*)op = *(int*)((IntPtr)c + 24);
		*(int*)((IntPtr)op + 12) = *(int*)((IntPtr)c + 28);
	}

	internal unsafe static Ogre.Quaternion* GetOrientationPtr(OgreStaticMeshObjectRenderable* c)
	{
		return (Ogre.Quaternion*)((IntPtr)c + 96);
	}

	internal unsafe static Ogre.Vector3* GetPositionPtr(OgreStaticMeshObjectRenderable* c)
	{
		return (Ogre.Vector3*)((IntPtr)c + 84);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsCastShadowsFlag(OgreStaticMeshObjectRenderable* c)
	{
		return *(byte*)((IntPtr)c + 184) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSecondaryFlagSet(OgreStaticMeshObjectRenderable* c)
	{
		return *(byte*)((IntPtr)c + 185) != 0;
	}

	/// <summary>
	/// A non-zero cached pointer at offset 180 is preferred; zero falls back to the native lookup.
	/// </summary>
	internal unsafe static std.NativeOperationRef* GetRenderableHandle(OgreStaticMeshObjectRenderable* c)
	{
		uint d = (uint)(*(int*)((IntPtr)c + 180));
		if (d != 0u)
		{
			return (std.NativeOperationRef*)d;
		}
		return Module1.GetRenderOperationHandle((Ogre.Renderable*)c);
	}

	/// <summary>
	/// uint.MaxValue marks the reason as not yet set, so any other value, including 0 for detach,
	/// counts as set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSet()
	{
		int c;
		if (Module1.__native_dllmain_reason == uint.MaxValue)
		{
			c = 0;
		}
		else
		{
			c = 1;
		}
		return (byte)c != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		return (byte)((Module1.__native_dllmain_reason == 1u) ? 1 : 0) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return (byte)((Module1.__native_dllmain_reason == 0u) ? 1 : 0) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsVcclritReasonSet()
	{
		int c;
		if (Module1.__native_vcclrit_reason == uint.MaxValue)
		{
			c = 0;
		}
		else
		{
			c = 1;
		}
		return (byte)c != 0;
	}

	/// <summary>
	/// True when no DllMain reason is recorded, when a vcclrit reason is recorded, or when the
	/// DllMain reason is neither attach (1) nor detach (0).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsOutsideDllLifecycle()
	{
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

	/// <summary>
	/// True only while a start stage is pending and not finished; the process stage also requires
	/// native start-up to still be uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunExitCallbacks()
	{
		int c;
		if ((Module1.IsNativeStartPending() && !Module1.nativeStageDone) || (Module1.IsProcessStartPending() && !Module1.processStageDone && Module1.__native_startup_state == __enative_startup_state.__uninitialized))
		{
			c = 1;
		}
		else
		{
			c = 0;
		}
		return (byte)c != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStartupComplete()
	{
		return Module1.startupComplete;
	}

	internal static void ResetExitRegistration()
	{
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

	internal unsafe static void OnDefaultAppDomainInitFailed(LanguageSupport* c)
	{
		Module1.SetHandleTarget((NativeStringHandle*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.InitializeDefaultDomain();
	}

	[DebuggerStepThrough]
	internal unsafe static void OnUnloadRegistrationFailed(LanguageSupport* c)
	{
		Module1.SetHandleTarget((NativeStringHandle*)c, "The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterUnloadHandler(new EventHandler(Module1.OnAppDomainUnload));
	}

	internal static void RunAppExitCallback()
	{
		Module1._app_exit_callback();
	}

	/// <summary>
	/// Only the domain that owns process start-up runs _cexit and resets the start-up state, so a
	/// second domain exiting leaves it alone.
	/// </summary>
	internal unsafe static int OnProcessExit(void* cookie)
	{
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

	/// <summary>
	/// The exchange on shutdownSignaled makes the exit callbacks run at most once even if unload is
	/// raised twice; the default domain is torn down only by the last active domain.
	/// </summary>
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnAppDomainUnload(object source, EventArgs arguments)
	{
		if (exitRegistered != 0 && Interlocked.Exchange(ref Module1.shutdownSignaled, 1) == 0)
		{
			bool c = Interlocked.Decrement(ref activeDomainCount) == 0;
			Module1._app_exit_callback();
			if (c)
			{
				Module1.UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Mirrors the unload path after a failed start-up; any exception from cleanup is reported
	/// together with the original one rather than replacing it.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void HandleUnloadException(LanguageSupport* c, Exception innerException)
	{
		try
		{
			bool s = Interlocked.Decrement(ref Module1.activeDomainCount) == 0;
			Module1.RunAppExitCallback();
			if (s)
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
	/// and d records whether it happened, so cleanup decrements only a count that was actually
	/// raised.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void InitializeNative(LanguageSupport* c)
	{
		bool d = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The handle's message is set first so a failure in InitializeModule is logged with
			// this text.
			Module1.SetHandleTarget((NativeStringHandle*)c, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref activeDomainCount);
				d = true;
			}
			Module1.InitializeModule(c);
		}
		catch (Exception exception)
		{
			if (d)
			{
				Module1.HandleUnloadException(c, exception);
			}
			Module1.LogError(Module1.GetHandleTarget((NativeStringHandle*)c), exception);
		}
		catch
		{
			if (d)
			{
				Module1.HandleUnloadException(c, null);
			}
			Module1.LogError(Module1.GetHandleTarget((NativeStringHandle*)c), null);
		}
	}

	internal unsafe static LanguageSupport* CreateNativeHandle(LanguageSupport* c)
	{
		Module1.AllocGCHandle((NativeStringHandle*)c);
		return c;
	}

	internal unsafe static void FreeNativeHandle(LanguageSupport* c)
	{
		Module1.FreeGCHandle((NativeStringHandle*)c);
	}

	/// <summary>
	/// Allocates an empty GCHandle and stores it as a 32-bit value in the first word; this layout
	/// assumes 32-bit pointers.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe NativeStringHandle* AllocGCHandle(NativeStringHandle* c)
	{
		IntPtr d = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = d.ToInt32();
		return c;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(NativeStringHandle* c)
	{
		IntPtr d = new IntPtr(*(int*)c);
		GCHandle s = (GCHandle)d;
		s.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static NativeStringHandle* SetHandleTarget(NativeStringHandle* c, string t)
	{
		IntPtr d = new IntPtr(*(int*)c);
		GCHandle s = (GCHandle)d;
		s.Target = t;
		return c;
	}

	internal unsafe static string GetHandleTarget(NativeStringHandle* c)
	{
		IntPtr d = new IntPtr(*(int*)c);
		GCHandle s = (GCHandle)d;
		return (string)s.Target;
	}

	internal unsafe static void RegisterAtexitCallback()
	{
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
		return Module1.IsExitListInitialized();
	}

	/// <summary>
	/// Reserves 128 bytes, which is 32 four-byte function pointer slots; begin and end start equal,
	/// meaning the list is empty. Returns 0 if the exit list could not be initialized.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int flag = 1;
		int result = 0;
		if (Module1.EnsureExitListInitialized() == (flag != 0))
		{
			IntPtr c = Marshal.AllocHGlobal(128);
			Module1.exitListBegin = (delegate*<void>*)c.ToPointer();
			Module1.exitListEnd = Module1.exitListBegin;
			Module1.exitListSize = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Unlike _initatexit_m, this always returns 1, even when the list was not set up.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		int flag = 1;
		if (Module1.EnsureExitListInitialized() == (flag != 0))
		{
			IntPtr c = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)c.ToPointer();
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal unsafe static void SetHandleValue(NativeBoxHandle* c, object value)
	{
		*(int*)c = 0;
		Module1.StoreHandleValue(c, value);
	}

	/// <summary>
	/// A zero slot yields null; otherwise the stored value is treated as a GCHandle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetHandleValue(NativeBoxHandle* c)
	{
		uint d = (uint)(*(int*)c);
		if (d != 0u)
		{
			IntPtr s = new IntPtr(d);
			return (ValueType)GCHandle.FromIntPtr(s);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is used as a metadata token and resolved within this module.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		IntPtr c;
		RuntimeMethodHandle d;
		ModuleHandle s = Module1.GetThisModuleHandle();
		d = s.ResolveMethodHandle((int)methodToken);
		c = d.GetFunctionPointer();
		return (delegate*<void*>)c.ToPointer();
	}
}
