using System;
using System.Text;

class StringTransforms
{
	static bool firstFlag;
	static bool secondFlag = false;
	static bool thirdFlag = false;
	static bool fourthFlag = false;

	internal static void ApplyFlag( bool value )
	{
	}
	internal static string ReverseCharCodes( string value )
	{
		string result = "";
		int index;
		for( index = 0; index < value.Length; index++ )
		{
			// The byte cast keeps only the low eight bits, so every output char is 0-255; 'A' (65)
			// becomes 190, and applying this twice restores text limited to that range.
			result += (char)( 255 - (byte)value[ index ] );
		}

		string output = result;
		return output;
	}
	internal static string DecodeBase64Unicode( string value )
	{
		byte[] bytes = Convert.FromBase64String( value );
		// Encoding.Unicode reads the bytes as little-endian UTF-16, two bytes per char.
		string text = Encoding.Unicode.GetString( bytes, 0, bytes.Length );
		return text;
	}
	internal static int GetDefaultCount()
	{
		return 0;
	}
	internal static object GetEmptyValue()
	{
		return null;
	}
	internal static void Release()
	{
	}

}
