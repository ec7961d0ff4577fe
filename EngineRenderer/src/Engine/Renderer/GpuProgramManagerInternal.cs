/*
 * Creates and tears down the GPU program singleton: Init asserts that none exists before creating
 * it, and Shutdown runs instance cleanup and then clears the reference.
 */
using System.Diagnostics;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a manager for GPU programs.
	/// </summary>
	public partial class GpuProgramManager
	{
		internal GpuProgramManager()
		{
		}

		internal static void Init()
		{
			Trace.Assert( instance == null );

			instance = new GpuProgramManager();
			instance.InitInternal();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}

		}

		internal void InitInternal()
		{
		}
	}
}
