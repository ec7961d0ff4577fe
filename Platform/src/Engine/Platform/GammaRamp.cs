#pragma warning disable CA2211


using Engine;
using static global::Module1;

namespace Engine.Platform
{
	/// <summary>
	/// Provides controlling of gamma brightness.
	/// </summary>
	public unsafe partial class GammaRamp
	{
		private static bool gammaRampInitialized;

		/// <summary>
		/// Restore the original gamma brightness.
		/// </summary>
		public static void RestoreGamma()
		{
			// Resetting to a gamma of 1 happens only after gamma has been changed, and it runs
			// only once per change.
			if (GammaRamp.gammaRampInitialized)
			{
				SetGamma(1f);
				GammaRamp.gammaRampInitialized = false;
			}
		}
	}
}
