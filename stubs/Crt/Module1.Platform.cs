// Stands in for the C++ runtime start-up members that only Platform's Module1 glue names (MSVC CRT /
// msvcmrt: start-up flags, the domain helpers, the exit list). Nothing calls that glue in a
// managed build; these only let it compile.

internal unsafe partial class Module1
{
	internal static bool nativeStageDone, processStageDone, initializationComplete, processStartupOwned;
	internal static int initializedModuleCount;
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

	internal static bool IsDefaultDomainReady()
	{
		return System.AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	internal static void PrepareDefaultDomain()
	{
	}

	internal static void InitializeDefaultDomainCore()
	{
	}

	internal static void UninitializeDefaultDomain()
	{
	}

	internal static void InitializeModuleCore( global::CrtImplementation.LanguageSupport* languageSupport )
	{
	}

	internal static void StoreHandleValue( global::CrtImplementation.NativeBoxHandle* box, object value )
	{
	}

	internal static void AppDomainExitCallback()
	{
	}
}
