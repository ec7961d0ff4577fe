// Stands in for the windows.h and dinput.h types that the Win32 declarations in Platform's Module1.cs
// and SystemMouseDevice name. The layouts match those of libwin32stub.so (win32.c).

internal struct HWND__
{
	public int unused;
}

internal struct HDC__
{
	public int unused;
}

internal struct HINSTANCE__
{
	public int unused;
}

internal unsafe struct IUnknown
{
	public void** lpVtbl;
}

/// <summary>COM objects: the first field is the vtable.</summary>
internal unsafe struct IDirectInputA
{
	public void** lpVtbl;
}

internal unsafe struct IDirectInputDeviceA
{
	public void** lpVtbl;
}

internal unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2, Data3;
	public fixed byte Data4[ 8 ];
}

internal unsafe struct _EXCEPTION_POINTERS
{
	public void* ExceptionRecord;
	public void* ContextRecord;
}

/// <summary>DEVMODEA.</summary>
internal unsafe struct _devicemodeA
{
	public fixed byte dmDeviceName[ 32 ];
	public ushort dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	public uint dmFields;
	public fixed byte dmUnion[ 16 ];
	public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
	public fixed byte dmFormName[ 32 ];
	public ushort dmLogPixels;
	public uint dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
	public fixed uint dmRest[ 8 ];
}

internal unsafe struct _DIOBJECTDATAFORMAT
{
	public _GUID* pguid;
	public uint dwOfs, dwType, dwFlags;
}

internal unsafe struct _DIDATAFORMAT
{
	public uint dwSize, dwObjSize, dwFlags, dwDataSize, dwNumObjs;
	public _DIOBJECTDATAFORMAT* rgodf;
}
