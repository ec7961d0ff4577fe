/*
 * String helpers: DecodeInverted maps each character to 255 minus its low byte, and DecodeBase64
 * reads base64 bytes as UTF-16 little-endian text. The remaining members return fixed defaults or
 * do nothing.
 */
using System;
using System.Text;

internal static class StringDecoder
{
  internal static void Initialize(bool value)
  {
  }

  internal static string DecodeInverted(string text)
  {
    string str1 = "";
    for (int index = 0; index < text.Length; ++index)
    {
      string str2 = str1;
      // The low byte is subtracted from 255, so 'A' (65) becomes 190; results stay within 0–255.
      char ch = (char) (byte) (((int) byte.MaxValue - (int) (byte) text[index]) % 65535);
      string str3 = ch.ToString();
      str1 = str2 + str3;
    }
    return str1;
  }

  internal static string DecodeBase64(string text)
  {
    byte[] bytes = Convert.FromBase64String(text);
    return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
  }

  internal static int GetDefaultInt()
  {
    return 0;
  }

  internal static object GetDefaultObject()
  {
    return (object) null;
  }

  internal static void Noop()
  {
  }
}
