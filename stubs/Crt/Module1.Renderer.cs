// Stands in for the C++ runtime start-up members that only EngineRenderer's Module1 glue (Module1.Startup.cs)
// names (MSVC CRT / msvcmrt: start-up flags, the domain helpers, the exit list). Nothing calls
// that glue in a managed build; these only let it compile.

internal unsafe partial class Module1
{
	internal static bool nativeStageDone, processStageDone, processStartupOwned, startupComplete;
	internal static int activeDomainCount;
	internal static delegate*<void>* exitListBegin, exitListEnd;
	internal static uint exitListSize;

	internal static bool IsNativeStartPending()
	{
		return false;
	}

	internal static bool IsProcessStartPending()
	{
		return false;
	}

	internal static void InitializeDefaultDomain()
	{
	}

	internal static void UninitializeDefaultDomain()
	{
	}

	internal static void InitializeModule( LanguageSupport* c )
	{
	}

	internal static void AppDomainExitCallback()
	{
	}

	internal static bool IsExitListInitialized()
	{
		return exitListBegin != null;
	}

	internal static void InitializeExitList()
	{
	}

	internal static void StoreHandleValue( NativeBoxHandle* c, object value )
	{
		c->ptr = System.Runtime.InteropServices.GCHandle.ToIntPtr( System.Runtime.InteropServices.GCHandle.Alloc( value ) ).ToPointer();
	}
}

/// <summary>Holds a GCHandle to the current load-failure message.</summary>
internal struct LanguageSupport
{
	public System.IntPtr handle;
}

namespace CrtImplementation
{
	internal static class Progress
	{
		internal enum State
		{
			Uninitialized,
			Started,
			Initialized,
		}
	}

	/// <summary>A type of the module, to reach the module's handle.</summary>
	internal sealed class ThisModule
	{
	}
}
