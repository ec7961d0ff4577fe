#pragma warning disable CA2211


using Engine;
using Engine.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using static global::Module1;

namespace Engine.Platform
{
	/// <summary>
	/// Information about display settings.
	/// </summary>
	public partial class DisplaySettings
	{
		internal static bool videoModeChanged;
		internal static List<VideoMode> videoModes;
		internal static bool allowChangeDisplayFrequency = true;

		/// <summary>
		/// Resets video mode to desktop video mode.
		/// </summary>
		public static unsafe void RestoreVideoMode()
		{
			// The desktop mode is restored only if this class changed it; a null mode with flags 0
			// reverts to the registry settings.
			if (DisplaySettings.videoModeChanged)
			{
				global::Module1.ChangeDisplaySettingsA(null, 0u);
				// The flag is cleared so that repeated calls, such as one at exit, do nothing.
				DisplaySettings.videoModeChanged = false;
			}
		}

		/// <summary>
		/// Gets the list of a video modes available on this system.
		/// </summary>
		public static ReadOnlyCollection<VideoMode> VideoModes
		{
			get
			{
				// The mode list is built once, on first use, and then cached.
				if (DisplaySettings.videoModes == null)
				{
					GenerateVideoModes();
				}
				return DisplaySettings.videoModes.AsReadOnly();
			}
		}

		/// <summary>
		/// Whether the specified <see cref="VideoMode"/> is exists.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool VideoModeExists(VideoMode videoMode)
		{
			if (DisplaySettings.videoModes == null)
			{
				GenerateVideoModes();
			}
			// Equality is checked by value with the VideoMode == operator, so a copy that has the
			// same fields matches.
			foreach (VideoMode current in DisplaySettings.videoModes.AsReadOnly())
			{
				if (videoMode == current)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Whether video mode was changed.
		/// </summary>
		public static bool VideoModeChanged
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return DisplaySettings.videoModeChanged;
			}
		}

		/// <summary>
		/// Allows to change monitor frequency.
		/// </summary>
		public static bool AllowChangeDisplayFrequency
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return DisplaySettings.allowChangeDisplayFrequency;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				DisplaySettings.allowChangeDisplayFrequency = value;
			}
		}
	}
}
