#pragma warning disable CA2211


using Engine.MathEx;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static global::Module1;

namespace Engine.Platform
{
	/// <summary>
	/// Represents a mice connected to the system.
	/// </summary>
	public unsafe partial class SystemMouseDevice
	{
		internal static SystemMouseDevice instance;

		/// <summary>
		/// These are raw DirectInput COM pointers owned by this instance and released in
		/// ShutdownInternal.
		/// </summary>
		internal global::IDirectInputA* pDI;
		internal global::IDirectInputDeviceA* pMouse;

		/// <summary>
		/// Represents a state of the mouse.
		/// </summary>
		public struct State
		{
			internal Vec3i position;

			internal State(Vec3i position)
			{
				this.position = position;
			}

			/// <summary>
			/// Gets the position of the mouse cursor.
			/// </summary>
			public Vec3i Position
			{
				get
				{
					return this.position;
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Init(int controlHandle)
		{
			// Only one device may exist; Shutdown must be called before Init runs again.
			Trace.Assert(instance == null);
			instance = new SystemMouseDevice();
			// On failure, the partial instance is shut down and cleared, so Instance is null
			// afterward.
			if (!instance.InitInternal(controlHandle))
			{
				if (instance != null)
				{
					instance.ShutdownInternal();
					instance = null;
				}
				return false;
			}
			return true;
		}

		public static void Shutdown()
		{
			// Calling this when no instance exists does nothing, so calling it twice is harmless.
			if (instance != null)
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		/// <summary>
		/// Internal class singleton instance.
		/// </summary>
		public static SystemMouseDevice Instance
		{
			get
			{
				return instance;
			}
		}
	}
}
