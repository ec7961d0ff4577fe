/*
 * Declares the Win32, DirectInput and C runtime entry points that the display, gamma and mouse
 * classes call, and runs the module's load and unload lifecycle. On load, InitializeModule stores
 * an error message, increments initializedModuleCount and calls InitializeModuleCore. If that
 * fails, CleanupAfterFailure undoes the count, runs the app exit callback and uninitializes the
 * default domain if it was the last module, then a module-load exception is thrown carrying the
 * stored message. The message lives in a GCHandle whose value is kept in the first int of a
 * LanguageSupport struct. ConstructLanguageSupport must allocate it before any SetHandleMessage or
 * GetHandleMessage call, and DestructLanguageSupport frees it last. DomainUnload and the exit
 * lists handle teardown when the app domain goes away.
 */
#pragma warning disable CA2211


using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using static global::Module1;

internal unsafe partial class Module1
{
	/// <summary>
	/// A 0/1 flag flipped by Interlocked.Exchange in DomainUnload, so the exit work there runs at
	/// most once until ResetExitCallbackInvoked sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitCallbackInvoked;

	/// <summary>
	/// Each Progress.State field is only returned to its default value here, by the matching Reset
	/// method.
	/// </summary>
	[FixedAddressValueType]
	internal static global::CrtImplementation.Progress.State firstInitState;

	[FixedAddressValueType]
	internal static bool moduleReady;

	[FixedAddressValueType]
	internal static global::CrtImplementation.Progress.State secondInitState;

	/// <summary>
	/// DomainUnload does nothing while this is 0, and ResetExitRegistered puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitRegistered;

	[FixedAddressValueType]
	internal static global::CrtImplementation.Progress.State thirdInitState;

	[FixedAddressValueType]
	internal static global::CrtImplementation.Progress.State fourthInitState;

	/// <summary>
	/// Capacity in entries of the app-domain exit list, set to 32 by _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static global::CrtImplementation.NativeBoxHandle handleHolder;

	/// <summary>
	/// Start of the app-domain exit list; when the end pointer equals this one, the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void __security_init_cookie();

	[DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("msvcm90.dll", EntryPoint = "ThrowModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("msvcm90.dll", EntryPoint = "RaiseLoadFailure", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RaiseLoadFailure();

	[DllImport("msvcm90.dll", EntryPoint = "ThrowNestedModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	[DllImport("msvcm90.dll", EntryPoint = "RegisterModuleUninitializer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// DisplaySettings.RestoreVideoMode passes a null mode and flags of 0, which Win32 treats as a
	/// return to the display mode stored in the registry.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int ChangeDisplaySettingsA(_devicemodeA* p0, uint p1);

	/// <summary>
	/// Fills the given DEVMODE for one mode index of the named device, or of the current device
	/// when the name is null, and returns 0 once the index runs past the last mode.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "EnumDisplaySettingsA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int EnumDisplaySettingsA(sbyte* p0, uint p1, _devicemodeA* p2);

	[DllImport("user32.dll", EntryPoint = "ReleaseDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int ReleaseDC(HWND__* p0, HDC__* p1);

	/// <summary>
	/// The buffer is three consecutive 256-entry arrays of 16-bit values, for red, green and blue;
	/// the getter below uses the same layout.
	/// </summary>
	[DllImport("gdi32.dll", EntryPoint = "SetDeviceGammaRamp", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int SetDeviceGammaRamp(HDC__* p0, void* p1);

	[DllImport("gdi32.dll", EntryPoint = "GetDeviceGammaRamp", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int GetDeviceGammaRamp(HDC__* p0, void* p1);

	/// <summary>
	/// A device context obtained here must be handed back through ReleaseDC.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "GetDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern HDC__* GetDC(HWND__* p0);

	[DllImport("user32.dll", EntryPoint = "GetDesktopWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern HWND__* GetDesktopWindow();

	[DllImport("kernel32.dll", EntryPoint = "GetModuleHandleA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern HINSTANCE__* GetModuleHandleA(sbyte* p0);

	/// <summary>
	/// Creates the DirectInput object for the requested version and interface ID and writes it
	/// through the void** argument; SystemMouseDevice keeps pointers to such objects.
	/// </summary>
	[DllImport("dinput.dll", EntryPoint = "DirectInputCreateEx", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int DirectInputCreateEx(HINSTANCE__* p0, uint p1, _GUID* p2, void** p3, IUnknown* p4);

	/// <summary>
	/// uint.MaxValue in __native_dllmain_reason means the code is not running inside DllMain; any
	/// other value is the DllMain reason code.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInDllMain()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInProcessAttach()
	{
		// Reason 1 is DLL_PROCESS_ATTACH.
		return __native_dllmain_reason == 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInProcessDetach()
	{
		// Reason 0 is DLL_PROCESS_DETACH.
		return __native_dllmain_reason == 0u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInVcclrit()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		// True outside DllMain, when a vcclrit reason is set, or for any DllMain reason other than
		// attach or detach. For example, reason 2 with no vcclrit reason gives true, while reason
		// 1 with no vcclrit reason gives false.
		return (__native_dllmain_reason == uint.MaxValue) || (__native_vcclrit_reason != uint.MaxValue) || ((__native_dllmain_reason != 1u) && (__native_dllmain_reason != 0u));
	}

	internal static int _DllMainCRTStartup(void* cookie)
	{
		// Does no startup work here and always returns 0.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True when the native stage is pending and not done, or when the process stage is
		// pending, not done, and the native startup state is still uninitialized.
		return (IsNativeStartPending() && !nativeStageDone) || (IsProcessStartPending() && !processStageDone && (__native_startup_state == __enative_startup_state.__uninitialized));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationComplete()
	{
		return initializationComplete;
	}

	internal static void ResetExitRegistered()
	{
		exitRegistered = 0;
	}

	internal static void ResetExitCallbackInvoked()
	{
		exitCallbackInvoked = 0;
	}

	internal static void ResetModuleReady()
	{
		moduleReady = false;
	}

	internal static void ResetThirdInitState()
	{
		thirdInitState = default(global::CrtImplementation.Progress.State);
	}

	internal static void ResetSecondInitState()
	{
		secondInitState = default(global::CrtImplementation.Progress.State);
	}

	internal static void ResetFourthInitState()
	{
		fourthInitState = default(global::CrtImplementation.Progress.State);
	}

	internal static void ResetFirstInitState()
	{
		firstInitState = default(global::CrtImplementation.Progress.State);
	}

	internal static void InitializeDefaultDomain(global::CrtImplementation.LanguageSupport* languageSupport)
	{
		// The message is stored before the core step so that a failure inside it is reported with
		// this text.
		SetHandleMessage((global::NativeStringHandle*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomainCore();
	}

	[DebuggerStepThrough]
	internal static void InitializeUninitializer(global::CrtImplementation.LanguageSupport* languageSupport)
	{
		SetHandleMessage((global::NativeStringHandle*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		// DomainUnload becomes the handler run when the module is unloaded.
		RegisterModuleUninitializer(DomainUnload);
	}

	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	internal static int _DllThreadAttach(void* cookie)
	{
		// The exit callback runs first, and then both stage flags are cleared so that
		// NeedsInitialization can report pending work again.
		_exit_callback();
		nativeStageDone = false;
		// The C runtime is exited and the startup state is reset only when processStartupOwned is
		// set, and it is then cleared so this runs at most once.
		if (processStartupOwned)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			processStartupOwned = false;
		}
		processStageDone = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange returns the old value, so only the first caller to find
		// exitCallbackInvoked at 0 enters, even if several unload events fire.
		if ((exitRegistered != 0) && (Interlocked.Exchange(ref exitCallbackInvoked, 1) == 0))
		{
			// Only the caller that brings initializedModuleCount to zero uninitializes the default
			// domain.
			bool isLast = Interlocked.Decrement(ref initializedModuleCount) == 0;
			// The app exit callback runs for the caller that enters, and always before the default
			// domain is uninitialized.
			_app_exit_callback();
			if (isLast)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static void CleanupAfterFailure(global::CrtImplementation.LanguageSupport* languageSupport, Exception innerException)
	{
		// A failure during cleanup is wrapped together with the original exception by
		// ThrowNestedModuleLoadException; the catch with no exception type also covers thrown
		// objects that are not Exception.
		try
		{
			bool isLast = Interlocked.Decrement(ref initializedModuleCount) == 0;
			RunAppExitCallback();
			if (isLast)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception exception)
		{
			ThrowNestedModuleLoadException(innerException, exception);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void InitializeModule(global::CrtImplementation.LanguageSupport* languageSupport)
	{
		// countIncremented is set only after initializedModuleCount has been incremented, so
		// cleanup on failure decrements it only when this call incremented it.
		bool countIncremented = false;
		// Marks the following try as a constrained execution region, so its handlers are prepared
		// before the try body runs.
		global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleMessage((global::NativeStringHandle*)languageSupport, "The C++ module failed to load.\n");
			global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in an empty try's finally so that a thread abort cannot separate
			// it from setting countIncremented.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref initializedModuleCount);
				countIncremented = true;
			}
			// Any exception from here reaches the handlers below with countIncremented already
			// true.
			InitializeModuleCore(languageSupport);
		}
		catch (Exception ex)
		{
			if (countIncremented)
			{
				CleanupAfterFailure(languageSupport, ex);
			}
			// Uses whatever message the slot currently holds, which later SetHandleMessage calls
			// on the same struct would have replaced.
			ThrowModuleLoadException(GetHandleMessage((global::NativeStringHandle*)languageSupport), ex);
		}
		catch
		{
			if (countIncremented)
			{
				CleanupAfterFailure(languageSupport, null);
			}
			ThrowModuleLoadException(GetHandleMessage((global::NativeStringHandle*)languageSupport), null);
		}
	}

	internal static global::CrtImplementation.LanguageSupport* ConstructLanguageSupport(global::CrtImplementation.LanguageSupport* languageSupport)
	{
		// The slot must exist before SetHandleMessage or GetHandleMessage touch it, since both
		// read the handle value stored here.
		AllocateHandle((global::NativeStringHandle*)languageSupport);
		return languageSupport;
	}

	internal static void DestructLanguageSupport(global::CrtImplementation.LanguageSupport* languageSupport)
	{
		FreeHandle((global::NativeStringHandle*)languageSupport);
	}

	[DebuggerStepThrough]
	internal static global::NativeStringHandle* AllocateHandle(global::NativeStringHandle* handle)
	{
		// A normal GCHandle with no target is allocated, and its handle value is written into the
		// first 4 bytes of the struct as an int.
		IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
		*(int*)handle = (int)pointer.ToPointer();
		return handle;
	}

	[DebuggerStepThrough]
	internal static void FreeHandle(global::NativeStringHandle* handle)
	{
		// The handle is rebuilt from the stored int and freed, and the slot is then zeroed.
		IntPtr pointer = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)pointer;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	[DebuggerStepThrough]
	internal static global::NativeStringHandle* SetHandleMessage(global::NativeStringHandle* handle, string message)
	{
		IntPtr pointer = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)pointer;
		// Only the handle's target changes, so the stored handle value stays the same across
		// messages.
		gCHandle.Target = message;
		return handle;
	}

	internal static string GetHandleMessage(global::NativeStringHandle* handle)
	{
		IntPtr pointer = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)pointer;
		// Returns null if no message was ever set, since the handle was allocated with a null
		// target.
		return (string)gCHandle.Target;
	}

	internal static void RegisterAppDomainExit()
	{
		// AppDomainExitCallback is registered to run when the app domain exits.
		_atexit_m_appdomain(&AppDomainExitCallback);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureDefaultDomain()
	{
		// PrepareDefaultDomain runs only if IsDefaultDomainReady is false; the result is checked
		// again afterward because PrepareDefaultDomain may fail to make it true.
		if (!IsDefaultDomainReady())
		{
			PrepareDefaultDomain();
		}
		// Checked again because PrepareDefaultDomain is not assumed to succeed; the caller
		// allocates an exit list only on true.
		return IsDefaultDomainReady();
	}

	[DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		int result = 0;
		if (EnsureDefaultDomain())
		{
			// The list holds 32 function-pointer entries, matching the capacity of 32.
			IntPtr memory = Marshal.AllocHGlobal(32 * IntPtr.Size);
			// Begin and end start equal, so the list is empty with room for 32 entries.
			exitListBegin = (delegate*<void>*)memory.ToPointer();
			exitListEnd = exitListBegin;
			exitListSize = 32u;
			result = 1;
		}
		// Returns 1 only when the default domain was ready and the list was allocated, otherwise
		// 0.
		return result;
	}

	[DebuggerStepThrough]
	internal static int _initatexit_app_domain()
	{
		if (EnsureDefaultDomain())
		{
			// Same layout as the module exit list: 32 pointer-sized entries, starting empty.
			IntPtr memory = Marshal.AllocHGlobal(32 * IntPtr.Size);
			__onexitbegin_app_domain = (delegate*<void>*)memory.ToPointer();
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
			return 1;
		}
		return 0;
	}

	[DebuggerStepThrough]
	internal static void InitializeHandleBox(global::CrtImplementation.NativeBoxHandle* box, object value)
	{
		*(int*)box = 0;
		StoreHandleValue(box, value);
	}

	[DebuggerStepThrough]
	internal static ValueType GetHandleValue(global::CrtImplementation.NativeBoxHandle* box)
	{
		// A value of 0 gives null; any other value is turned back into a GCHandle and returned
		// boxed as a ValueType.
		uint handleValue = (uint)(*(int*)box);
		if (handleValue != 0)
		{
			IntPtr pointer = new IntPtr(handleValue);
			return GCHandle.FromIntPtr(pointer);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static global::System.ModuleHandle GetThisModuleHandle()
	{
		// The handle of the module that contains the ThisModule type, which is used to resolve
		// method tokens.
		return typeof(global::CrtImplementation.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer's value is read as a method token, resolved within this module, and the
		// native entry point of that method is returned as the function pointer.
		return (delegate*<void*>)global::Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
	}
}
