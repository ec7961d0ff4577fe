// Stands in for the C++ runtime (MSVC CRT / C++/CLI start-up) types that the module start-up glue
// of a Module1 class names. Nothing calls that glue in a managed build; these only let it compile.

namespace CrtImplementation
{
	internal static class Progress
	{
		internal enum State
		{
			Uninitialized,
			Started,
			Initialized
		}
	}

	/// <summary>Holds a GCHandle to the current load-failure message.</summary>
	internal struct LanguageSupport
	{
		public System.IntPtr handle;
	}

	/// <summary>A boxed GCHandle slot.</summary>
	internal struct NativeBoxHandle
	{
		public System.IntPtr handle;
	}

	/// <summary>A type of the module, to reach the module's handle.</summary>
	internal sealed class ThisModule
	{
	}
}

/// <summary>A GCHandle slot.</summary>
internal struct NativeStringHandle
{
	public System.IntPtr handle;
}
