/*
 * Reads relative mouse movement through DirectInput's COM interfaces, calling each method by its
 * vtable slot through an unmanaged function pointer. InitInternal creates the DirectInput object
 * and the mouse device in pDI and pMouse, sets a 16-byte data format and the cooperative level for
 * the control's window, then acquires the device. GetState reads the X, Y and wheel deltas, and
 * ShutdownInternal releases both objects.
 */
using System;
using Engine.MathEx;
using static global::Module1;

namespace Engine.Platform
{
	public unsafe partial class SystemMouseDevice
	{
		const int DIERR_INPUTLOST = unchecked( (int)0x8007001e );
		const int DIERR_NOTACQUIRED = unchecked( (int)0x8007000c );

		//IDirectInputA, IDirectInputDeviceA and IUnknown vtable slots
		const int Release = 2, CreateDevice = 3, Acquire = 7, Unacquire = 8, GetDeviceState = 9,
			SetDataFormat = 11, SetCooperativeLevel = 13;

		bool InitInternal( int controlHandle )
		{
			Guid directInputId = new Guid( "89521360-aa8a-11cf-bfc7-444553540000" );
			Guid systemMouseId = new Guid( "6f1d2b60-d5a0-11cf-bfc7-444553540000" );

			IDirectInputA* directInput;
			if( DirectInputCreateEx( GetModuleHandleA( null ), 0x700, (_GUID*)&directInputId, (void**)&directInput, null ) < 0 )
				return false;
			// pDI and pMouse are stored as soon as each exists, so after an early false return
			// ShutdownInternal, which releases whichever is non-null, can still free them.
			pDI = directInput;

			IDirectInputDeviceA* mouse;
			if( ( (delegate* unmanaged[Stdcall]<IDirectInputA*, _GUID*, IDirectInputDeviceA**, IUnknown*, int>)pDI->lpVtbl[ CreateDevice ] )( pDI, (_GUID*)&systemMouseId, &mouse, null ) < 0 )
				return false;
			pMouse = mouse;

			//the data format of DIMOUSESTATE: X, Y and Z axes, then 4 buttons
			_DIOBJECTDATAFORMAT* objects = stackalloc _DIOBJECTDATAFORMAT[ 7 ];
			for( int n = 0; n < 7; n++ )
			{
				// Offsets 0, 4 and 8 hold the three axes as ints; n + 9 gives 12 to 15 for the
				// four button bytes, filling the 16 bytes of dwDataSize.
				objects[ n ].dwOfs = n < 3 ? (uint)n * 4 : (uint)n + 9;
				//DIDFT_AXIS or DIDFT_BUTTON, any instance; all but X and Y optional
				objects[ n ].dwType = ( n < 3 ? 0x3u : 0xcu ) | 0xffff00 | ( n >= 2 ? 0x80000000 : 0 );
			}
			_DIDATAFORMAT format = new _DIDATAFORMAT();
			format.dwSize = (uint)sizeof( _DIDATAFORMAT );
			format.dwObjSize = (uint)sizeof( _DIOBJECTDATAFORMAT );
			format.dwFlags = 2;//DIDF_RELAXIS
			format.dwDataSize = 16;
			format.dwNumObjs = 7;
			format.rgodf = objects;
			if( ( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, _DIDATAFORMAT*, int>)pMouse->lpVtbl[ SetDataFormat ] )( pMouse, &format ) < 0 )
				return false;

			//DISCL_NONEXCLUSIVE | DISCL_FOREGROUND
			if( ( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, HWND__*, uint, int>)pMouse->lpVtbl[ SetCooperativeLevel ] )( pMouse, (HWND__*)controlHandle, 6 ) < 0 )
				return false;

			( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, int>)pMouse->lpVtbl[ Acquire ] )( pMouse );
			return true;
		}

		void ShutdownInternal()
		{
			if( pMouse != null )
			{
				( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, int>)pMouse->lpVtbl[ Unacquire ] )( pMouse );
				( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, int>)pMouse->lpVtbl[ Release ] )( pMouse );
				// Unacquire comes before Release, and the device goes before the DirectInput
				// object; nulling the pointers makes a second call do nothing.
				pMouse = null;
			}
			if( pDI != null )
			{
				( (delegate* unmanaged[Stdcall]<IDirectInputA*, int>)pDI->lpVtbl[ Release ] )( pDI );
				pDI = null;
			}
		}

		/// <summary>
		/// Gets the movement of the mouse since the last call.
		/// </summary>
		public State GetState()
		{
			//DIMOUSESTATE: lX, lY, lZ and 4 button bytes
			int* data = stackalloc int[ 4 ];
			var getDeviceState = (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, uint, int*, int>)pMouse->lpVtbl[ GetDeviceState ];
			// 16 is the byte size of the four-int buffer, matching dwDataSize.
			int result = getDeviceState( pMouse, 16, data );
			//the device is acquired again after the application lost the focus
			if( result == DIERR_INPUTLOST || result == DIERR_NOTACQUIRED )
			{
				if( ( (delegate* unmanaged[Stdcall]<IDirectInputDeviceA*, int>)pMouse->lpVtbl[ Acquire ] )( pMouse ) >= 0 )
					getDeviceState( pMouse, 16, data );
			}
			// Only the three axis values are returned; the button bytes in data[3] are not used.
			return new State( new Vec3i( data[ 0 ], data[ 1 ], data[ 2 ] ) );
		}
	}
}
