/*
 * Wraps a native shared pointer to an index buffer and exposes its index format, index count and
 * per-index size. Each property reads through the shared pointer on every call, so it reflects the
 * native buffer's current values. Disposal runs this type's cleanup and then the base class, in
 * both paths.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion Using directives

namespace Engine.Renderer
{
	/// <summary>
	/// Specialisation of HardwareBuffer for vertex index data.
	/// </summary>
	public partial class HardwareIndexBuffer : HardwareBuffer
	{
		/// <summary>
		/// The values must match the native numbering, because Type casts the native result
		/// straight to this enum.
		/// </summary>
		public enum IndexType
		{
			/// 16-bit indexes
			_16Bit = 0,
			/// 32-bit indexes
			_32Bit = 1
		}

		internal unsafe Ogre.HardwareIndexBufferSharedPtr* pRealObjectPtr;

		void DisposeHelperWithoutDispose()
		{
			DisposeHelper();
		}

		public unsafe HardwareIndexBuffer.IndexType Type
		{
			get
			{
				return (HardwareIndexBuffer.IndexType)OgreNativeApi.OgreHardwareIndexBuffer_getType(
					OgreNativeApi.SharedPtrOgreHardwareIndexBuffer_Get(pRealObjectPtr));
			}
		}

		public unsafe int IndexCount
		{
			get
			{
				return (int)OgreNativeApi.OgreHardwareIndexBuffer_getNumIndexes(
					OgreNativeApi.SharedPtrOgreHardwareIndexBuffer_Get(pRealObjectPtr));
			}
		}

		public unsafe int IndexSizeInBytes
		{
			get
			{
				return (int)OgreNativeApi.OgreHardwareIndexBuffer_getIndexSize(
					OgreNativeApi.SharedPtrOgreHardwareIndexBuffer_Get(pRealObjectPtr));
			}
		}

		/// <summary>
		/// The finally blocks make base cleanup run even when the helper throws.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeHelperWithoutDispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					DisposeHelper();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
