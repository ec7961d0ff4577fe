/* Stand-in for the Win32 calls the engine declares (user32, gdi32, kernel32 timers and
   module handle, DirectInput 7 mouse), built as libwin32stub.so and mapped with Mono <dllmap>.
   It keeps real state: the cursor display counter, the display mode (the X display's size at
   start, then what ChangeDisplaySettingsA set), the gamma ramp and, for the mouse device, the
   pointer devices' own motion on the X display since the last read. */
#include <X11/Xlib.h>
#include <X11/extensions/XInput2.h>
#include <X11/keysym.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct { char dmDeviceName[32]; uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	uint32_t dmFields; char dmUnion[16]; int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
	char dmFormName[32]; uint16_t dmLogPixels; uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight,
	dmDisplayFlags, dmDisplayFrequency, dmRest[8]; } DEVMODEA;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { const void *pguid; uint32_t dwOfs, dwType, dwFlags; } DIOBJECTDATAFORMAT;
typedef struct { uint32_t dwSize, dwObjSize, dwFlags, dwDataSize, dwNumObjs; void *rgodf; } DIDATAFORMAT;

#define DM_BITSPERPEL 0x40000
#define DM_PELSWIDTH 0x80000
#define DM_PELSHEIGHT 0x100000
#define DM_DISPLAYFREQUENCY 0x400000
#define ENUM_CURRENT_SETTINGS 0xFFFFFFFFu
#define ENUM_REGISTRY_SETTINGS 0xFFFFFFFEu
#define CDS_TEST 2
#define E_NOTIMPL ((int)0x80004001)
#define E_NOINTERFACE ((int)0x80004002)
#define E_HANDLE ((int)0x80070006)
#define DIERR_INVALIDPARAM ((int)0x80070057)
#define DIERR_NOTACQUIRED ((int)0x8007000C)
#define DIERR_DEVICENOTREG ((int)0x80040154)

static Display *display;
static int cursorCount, desktopWidth, desktopHeight, desktopBits, modeWidth, modeHeight, modeBits, modeFrequency = 60;
static uint16_t gammaRamp[3][256];
static int desktopWindow, deviceContext;

/* Opens the X display once and takes the desktop mode and an identity ramp from it. */
static Display *Open(void)
{
	if (!display && (display = XOpenDisplay(NULL)))
	{
		modeWidth = desktopWidth = DisplayWidth(display, DefaultScreen(display));
		modeHeight = desktopHeight = DisplayHeight(display, DefaultScreen(display));
		modeBits = desktopBits = DefaultDepth(display, DefaultScreen(display)) > 16 ? 32 : 16;
		for (int i = 0; i < 256; i++)
			gammaRamp[0][i] = gammaRamp[1][i] = gammaRamp[2][i] = (uint16_t)(i * 257);
	}
	return display;
}

/* ---- user32 ---- */

int ShowCursor(int show)
{
	return show ? ++cursorCount : --cursorCount;
}

int ClipCursor(const void *rect)
{
	return 1;
}

int GetSystemMetrics(int index)
{
	if (!Open())
		return 0;
	switch (index)
	{
	case 0: return modeWidth;               /* SM_CXSCREEN */
	case 1: return modeHeight;              /* SM_CYSCREEN */
	case 43: return 5;                      /* SM_CMOUSEBUTTONS */
	case 80: return ScreenCount(display);   /* SM_CMONITORS */
	}
	return 0;
}

/* The high bits are set while the key is down, as Windows returns it (0xFF80). */
short GetKeyState(int key)
{
	static const int keys[][2] = { { 0x10, XK_Shift_L }, { 0x11, XK_Control_L }, { 0x12, XK_Alt_L },
		{ 0xA0, XK_Shift_L }, { 0xA1, XK_Shift_R }, { 0xA2, XK_Control_L }, { 0xA3, XK_Control_R },
		{ 0xA4, XK_Alt_L }, { 0xA5, XK_Alt_R } };
	char state[32];
	KeySym sym = key >= 'A' && key <= 'Z' ? (KeySym)(key | 0x20) : key >= '0' && key <= '9' ? (KeySym)key : 0;
	for (unsigned n = 0; n < sizeof(keys) / sizeof(keys[0]); n++)
		if (keys[n][0] == key)
			sym = keys[n][1];
	if (!sym || !Open())
		return 0;
	KeyCode code = XKeysymToKeycode(display, sym);
	XQueryKeymap(display, state);
	return code && (state[code / 8] & (1 << (code % 8))) ? (short)0xFF80 : 0;
}

/* The modes offered: the common sizes that fit the X display, and the display's own size,
   each at 16 and 32 bits and 60 Hz. */
static int Mode(uint32_t index, DEVMODEA *mode)
{
	static const int sizes[][2] = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1600, 900 }, { 1920, 1080 } };
	int fit[8][2], n = 0;
	for (unsigned k = 0; k < sizeof(sizes) / sizeof(sizes[0]); k++)
		if (sizes[k][0] <= desktopWidth && sizes[k][1] <= desktopHeight && (sizes[k][0] != desktopWidth || sizes[k][1] != desktopHeight))
			fit[n][0] = sizes[k][0], fit[n++][1] = sizes[k][1];
	fit[n][0] = desktopWidth, fit[n++][1] = desktopHeight;
	if (index >= 2u * n)
		return 0;
	mode->dmPelsWidth = fit[index % n][0];
	mode->dmPelsHeight = fit[index % n][1];
	mode->dmBitsPerPel = index < (uint32_t)n ? 16 : 32;
	mode->dmDisplayFrequency = 60;
	return 1;
}

int EnumDisplaySettingsA(const char *device, uint32_t index, DEVMODEA *mode)
{
	if (!Open())
		return 0;
	mode->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
	if (index == ENUM_CURRENT_SETTINGS || index == ENUM_REGISTRY_SETTINGS)
	{
		int current = index == ENUM_CURRENT_SETTINGS;
		mode->dmPelsWidth = current ? modeWidth : desktopWidth;
		mode->dmPelsHeight = current ? modeHeight : desktopHeight;
		mode->dmBitsPerPel = current ? modeBits : desktopBits;
		mode->dmDisplayFrequency = current ? modeFrequency : 60;
		return 1;
	}
	return Mode(index, mode);
}

/* A null mode goes back to the desktop mode; otherwise the fields named in dmFields must
   match a listed mode (DISP_CHANGE_BADMODE, -2, if none does). */
int ChangeDisplaySettingsA(DEVMODEA *mode, uint32_t flags)
{
	DEVMODEA listed;
	if (!Open())
		return -1;
	if (!mode)
	{
		modeWidth = desktopWidth, modeHeight = desktopHeight, modeBits = desktopBits, modeFrequency = 60;
		return 0;
	}
	for (uint32_t n = 0; Mode(n, &listed); n++)
	{
		if (((mode->dmFields & DM_PELSWIDTH) && mode->dmPelsWidth != listed.dmPelsWidth)
			|| ((mode->dmFields & DM_PELSHEIGHT) && mode->dmPelsHeight != listed.dmPelsHeight)
			|| ((mode->dmFields & DM_BITSPERPEL) && mode->dmBitsPerPel != listed.dmBitsPerPel)
			|| ((mode->dmFields & DM_DISPLAYFREQUENCY) && mode->dmDisplayFrequency != listed.dmDisplayFrequency))
			continue;
		if (!(flags & CDS_TEST))
			modeWidth = listed.dmPelsWidth, modeHeight = listed.dmPelsHeight, modeBits = listed.dmBitsPerPel, modeFrequency = listed.dmDisplayFrequency;
		return 0;
	}
	return -2;
}

void *GetDesktopWindow(void)
{
	return &desktopWindow;
}

void *GetDC(void *window)
{
	return Open() ? &deviceContext : NULL;
}

int ReleaseDC(void *window, void *dc)
{
	return dc == &deviceContext;
}

/* ---- gdi32 ---- */

int GetDeviceGammaRamp(void *dc, void *ramp)
{
	if (dc != &deviceContext)
		return 0;
	memcpy(ramp, gammaRamp, sizeof(gammaRamp));
	return 1;
}

int SetDeviceGammaRamp(void *dc, const void *ramp)
{
	if (dc != &deviceContext)
		return 0;
	memcpy(gammaRamp, ramp, sizeof(gammaRamp));
	return 1;
}

/* ---- kernel32 ---- */

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *counter)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*counter = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}

void *GetModuleHandleA(const char *name)
{
	return name ? dlopen(name, RTLD_LAZY | RTLD_NOLOAD) : dlopen(NULL, RTLD_LAZY);
}

/* ---- dinput: one IDirectInput object and the system mouse device (COM objects whose first
   field is the vtable). The device counts the pointer devices' motion from its acquisition and
   reports the motion since the last read, as DIMOUSESTATE (lX, lY, lZ, 4 buttons). ---- */

typedef struct { void **vtable; int references, acquired, dataSize, x, y; void *window; } Object;

static const GUID IID_IDirectInputA = { 0x89521360, 0xAA8A, 0x11CF, { 0xBF, 0xC7, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_IDirectInput7A = { 0x9A4CB684, 0x236D, 0x11D3, { 0x8E, 0x9D, 0x00, 0xC0, 0x4F, 0x68, 0x44, 0xAE } };
static const GUID GUID_SysMouse = { 0x6F1D2B60, 0xD5A0, 0x11CF, { 0xBF, 0xC7, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };

static int NotImplemented(void) { return E_NOTIMPL; }
static int AddRef(Object *o) { return ++o->references; }

static int Release(Object *o)
{
	int left = --o->references;
	if (!left)
		free(o);
	return left;
}

static int Pointer(int *x, int *y, unsigned *mask)
{
	Window root, child;
	int wx, wy;
	return Open() && XQueryPointer(display, DefaultRootWindow(display), &root, &child, x, y, &wx, &wy, mask);
}

static int xiOpcode, motionX, motionY;

/* The motion of the pointer devices summed since the first call, from XInput2's raw events, as
   DirectInput counts the mouse's own motion: a move of the cursor by SetCursorPos (an X pointer
   warp, as WinForms' Cursor.Position makes) is no motion. */
static int Motion(int *x, int *y)
{
	if (!xiOpcode)
	{
		int event, error, major = 2, minor = 0;
		unsigned char bits[XIMaskLen(XI_RawMotion)] = { 0 };
		XIEventMask mask = { XIAllMasterDevices, sizeof(bits), bits };
		if (!Open() || !XQueryExtension(display, "XInputExtension", &xiOpcode, &event, &error) ||
			XIQueryVersion(display, &major, &minor) != Success)
			return xiOpcode = 0;
		XISetMask(bits, XI_RawMotion);
		XISelectEvents(display, DefaultRootWindow(display), &mask, 1);
	}
	XSync(display, False);
	while (XPending(display))
	{
		XEvent e;
		XNextEvent(display, &e);
		if (e.xcookie.type != GenericEvent || e.xcookie.extension != xiOpcode || !XGetEventData(display, &e.xcookie))
			continue;
		XIRawEvent *raw = e.xcookie.data;
		const double *value = raw->raw_values;
		for (int axis = 0; axis < 2 && axis < raw->valuators.mask_len * 8; axis++)
			if (XIMaskIsSet(raw->valuators.mask, axis))
				*(axis ? &motionY : &motionX) += (int)*value++;
		XFreeEventData(display, &e.xcookie);
	}
	*x = motionX, *y = motionY;
	return 1;
}

static int Acquire(Object *o)
{
	if (!o->dataSize || !o->window)
		return DIERR_INVALIDPARAM;
	if (!o->acquired && !Motion(&o->x, &o->y))
		return DIERR_NOTACQUIRED;
	o->acquired = 1;
	return 0;
}

static int Unacquire(Object *o)
{
	o->acquired = 0;
	return 0;
}

static int GetDeviceState(Object *o, uint32_t size, int32_t *state)
{
	int x, y, pointerX, pointerY;
	unsigned mask;
	if (!o->acquired)
		return DIERR_NOTACQUIRED;
	if (size != (uint32_t)o->dataSize || size < 16 || !Motion(&x, &y) || !Pointer(&pointerX, &pointerY, &mask))
		return DIERR_INVALIDPARAM;
	memset(state, 0, size);
	state[0] = x - o->x;
	state[1] = y - o->y;
	o->x = x, o->y = y;
	uint8_t *buttons = (uint8_t *)(state + 3);
	buttons[0] = mask & Button1Mask ? 0x80 : 0;
	buttons[1] = mask & Button3Mask ? 0x80 : 0;
	buttons[2] = mask & Button2Mask ? 0x80 : 0;
	return 0;
}

static int SetDataFormat(Object *o, const DIDATAFORMAT *format)
{
	if (o->acquired || !format || format->dwObjSize != sizeof(DIOBJECTDATAFORMAT) || format->dwDataSize < 16)
		return DIERR_INVALIDPARAM;
	o->dataSize = format->dwDataSize;
	return 0;
}

static int SetCooperativeLevel(Object *o, void *window, uint32_t flags)
{
	if (!window)
		return E_HANDLE;
	o->window = window;
	return 0;
}

static void *deviceTable[18] = { NotImplemented, AddRef, Release, NotImplemented, NotImplemented, NotImplemented,
	NotImplemented, Acquire, Unacquire, GetDeviceState, NotImplemented, SetDataFormat, NotImplemented,
	SetCooperativeLevel, NotImplemented, NotImplemented, NotImplemented, NotImplemented };

static Object *Create(void **table)
{
	Object *o = calloc(1, sizeof(Object));
	o->vtable = table;
	o->references = 1;
	return o;
}

static int CreateDevice(Object *o, const GUID *device, Object **result, void *outer)
{
	if (memcmp(device, &GUID_SysMouse, sizeof(GUID)))
		return DIERR_DEVICENOTREG;
	*result = Create(deviceTable);
	return 0;
}

static void *inputTable[8] = { NotImplemented, AddRef, Release, CreateDevice, NotImplemented, NotImplemented,
	NotImplemented, NotImplemented };

int DirectInputCreateEx(void *instance, uint32_t version, const GUID *iid, void **result, void *outer)
{
	if (memcmp(iid, &IID_IDirectInputA, sizeof(GUID)) && memcmp(iid, &IID_IDirectInput7A, sizeof(GUID)))
		return E_NOINTERFACE;
	*result = Create(inputTable);
	return 0;
}
