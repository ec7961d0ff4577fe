/*
 * Static string helpers: one maps characters against 255, another turns Base64 into UTF-16 text,
 * and the rest do nothing or return constants.
 */
using System;
using System.Text;

class StringHelpers
{
	internal static void SetPlaybackFlag(bool enabled)
	{
	}

	/// <summary>
	/// Only each character's low byte is kept, then subtracted from 255; for example 'A' (65)
	/// becomes 190.
	/// </summary>
	internal static string InvertChars(string value)
	{
		string text = "";
		for (int i = 0; i < value.Length; i++)
		{
			text += (char)(255-(byte)value[i]);
		}
		return text;
	}

	internal static string DecodeBase64Unicode(string value)
	{
		byte[] bytes = Convert.FromBase64String(value);
		return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
	}

	internal static int GetDefaultCount()
	{
		return 0;
	}

	internal static object GetNullObject()
	{
		return null;
	}

	internal static void Reset()
	{
	}
}
