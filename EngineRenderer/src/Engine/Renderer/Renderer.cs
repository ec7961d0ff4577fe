/*
 * Wraps native renderer objects that are held through raw pointers. HardwareBuffer forwards its
 * lock, unlock and query calls on the native buffer to static Renderer functions. Texture reads
 * its name by converting its native shared pointer step by step. A HardwareBuffer is created empty
 * and must be bound to native memory by Init before use. Lock records the mapped address until
 * Unlock clears it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Reflection;

namespace Engine.Renderer
{
	public class HardwareBuffer : IDisposable
	{
		/// <summary>
		/// Set by Init. It is null before that and again after disposal.
		/// </summary>
		internal unsafe Ogre.HardwareBuffer* realObject = null;
		/// <summary>
		/// Holds the mapped address from the last Lock. It is Zero before any lock and after
		/// Unlock.
		/// </summary>
		internal IntPtr unmanagedLockPointer = IntPtr.Zero;

		/// <summary>
		/// Drops the wrapper's hold only by nulling the pointer and makes no native release call. A
		/// second call finds null and does nothing. Disposing after the renderer has shut down is
		/// logged as fatal.
		/// </summary>
		unsafe void CheckDispose()
		{
			if ( realObject != null )
			{
				if ( Renderer.rendererShutdowned )
				{
					string methodName = MethodBase.GetCurrentMethod().Name;
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
				}

				realObject = null;
			}
		}

		/// <summary>
		/// These are cast by value to the native lock options in Lock, so the numbers must match
		/// them.
		/// </summary>
		public enum LockOptions
		{
			Normal = 0,
			Discard = 1,
			ReadOnly = 2,
			NoOverwrite = 3,
		}

		/// <summary>
		/// These are flag values, and combined members are ORs: DynamicWriteOnlyDiscardable is 6 |
		/// 8 = 14.
		/// </summary>
		public enum Usage : int
		{
			Static = 1,
			Dynamic = 2,
			WriteOnly = 4,
			StaticWriteOnly = 5,
			DynamicWriteOnly = 6,

			Discardable = 8,

			DynamicWriteOnlyDiscardable = DynamicWriteOnly | Discardable,
		}

		public unsafe IntPtr Lock( LockOptions lockOptions )
		{
			// Kept so that GetUnmanagedLockPointer can return the address while the buffer is
			// locked.
			unmanagedLockPointer = (IntPtr)Renderer.HardwareBuffer_Lock( realObject, (Ogre.HardwareBuffer.LockOptions)lockOptions );
			return unmanagedLockPointer;
		}

		public unsafe void Unlock()
		{
			Renderer.HardwareBuffer_Unlock( realObject );
			// Cleared so that a stale mapped address is not handed out after the native unlock.
			unmanagedLockPointer = IntPtr.Zero;
		}

		public IntPtr GetUnmanagedLockPointer()
		{
			return unmanagedLockPointer;
		}

		public unsafe int GetSizeInBytes()
		{
			return (int)Renderer.HardwareBuffer_getSizeInBytes( realObject );
		}

		public unsafe Usage GetUsage()
		{
			return (Usage)Renderer.HardwareBuffer_getUsage( realObject );
		}

		public unsafe bool IsSystemMemory()
		{
			return Renderer.HardwareBuffer_isSystemMemory( realObject );
		}

		public unsafe bool HasShadowBuffer()
		{
			return Renderer.HardwareBuffer_hasShadowBuffer( realObject );
		}

		public unsafe bool IsLocked()
		{
			return Renderer.HardwareBuffer_isLocked( realObject );
		}

		internal HardwareBuffer()
		{
		}

		/// <summary>
		/// Must follow the internal constructor before any other member is used, since every call
		/// passes realObject to native code.
		/// </summary>
		internal unsafe void Init( Ogre.HardwareBuffer* realObject )
		{
			this.realObject = realObject;
		}

		/// <summary>
		/// Both values of disposing run the same cleanup.
		/// </summary>
		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				CheckDispose();
			}
			else
			{
				CheckDispose();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}

	[TypeConverter( typeof( TextureConverter ) )]
	[LogicSystemBrowsable( true )]
	public partial class Texture : IDisposable
	{
		/// <summary>
		/// Points to a native shared texture pointer, which Name and ToString unwrap to the raw
		/// texture.
		/// </summary>
		internal unsafe Ogre.TexturePtr* pRealObjectPtr = null;
		internal bool loaded;
		internal bool disposed;

		internal readonly Dictionary<int, HardwarePixelBuffer> buffers = new Dictionary<int, HardwarePixelBuffer>();

		public unsafe string Name
		{
			get
			{
				// Unwraps the shared pointer to the raw texture, views it as a resource and copies
				// its native name into a managed string.
				return new string( Renderer.Ogre_TextureAsResource_getName( Renderer.Ogre_Resource_TexturePointerToResourcePointer( (Ogre.Resource*)Renderer.Ogre_SharedPtr_Texture_to_Ptr( (NativeObject*)pRealObjectPtr ) ) ) );
			}
		}

		public HardwarePixelBuffer GetBuffer()
		{
			// Face 0 with the second argument 0.
			return GetBuffer( 0, 0 );
		}

		public HardwarePixelBuffer GetBuffer( int face )
		{
			return GetBuffer( face, 0 );
		}

		public enum Type : int
		{
			Type1D = 1,
			Type2D = 2,
			Type3D = 3,
			CubeMap = 4,
		}

		[FlagsAttribute]
		public enum Usage : int
		{
			Static = 1,
			Dynamic = 2,
			WriteOnly = 4,
			StaticWriteOnly = Static | WriteOnly,
			DynamicWriteOnly = Dynamic | WriteOnly,
			DynamicWriteOnlyDiscardable = 14,
			RenderTarget = 512,

			/// <summary>
			/// Evaluates to 256 | 5 = 261.
			/// </summary>
			Default = AutoMipmap | StaticWriteOnly,

			//Enable automatic mipmap generation for a given texture
			AutoMipmap = 256,
		}

		/// <summary>
		/// Same name lookup as Name.
		/// </summary>
		public override unsafe string ToString()
		{
			return new string( Renderer.Ogre_TextureAsResource_getName( Renderer.Ogre_Resource_TexturePointerToResourcePointer( (Ogre.Resource*)Renderer.Ogre_SharedPtr_Texture_to_Ptr( (NativeObject*)pRealObjectPtr ) ) ) );
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsDisposed()
		{
			return disposed;
		}

		/// <summary>
		/// Both values of disposing run the same CheckDispose.
		/// </summary>
		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				CheckDispose();
			}
			else
			{
				CheckDispose();
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}
}
