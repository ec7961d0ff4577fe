// Stands in for the C++ runtime's native start-up state and exit callbacks that the module
// start-up glue of a Module1 class names (MSVC CRT / msvcmrt). Nothing calls that glue in a
// managed build; these only let it compile.

internal unsafe partial class Module1
{
	internal enum __enative_startup_state
	{
		__uninitialized,
		__initializing,
		__initialized
	}

	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;

	internal static void _app_exit_callback()
	{
	}

	internal static void _exit_callback()
	{
	}

	internal static int _atexit_m_appdomain( delegate*<void> function )
	{
		return 0;
	}
}
