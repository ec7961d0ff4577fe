/*
 * Wraps a native shared pointer to a vertex buffer and reads the vertex count and per-vertex byte
 * size through it on each access. Disposal runs this type's cleanup first and then the base class,
 * whether or not it is disposing.
 */
#region Using directives

using System.Runtime.InteropServices;

#endregion Using directives

namespace Engine.Renderer
{
	/// <summary>
	/// Specialisation of HardwareBuffer used to store vertex data.
	/// </summary>
	public partial class HardwareVertexBuffer : HardwareBuffer
	{
		internal unsafe Ogre.HardwareVertexBufferSharedPtr* pRealObjectPtr;

		void DisposeHelperWithoutDispose()
		{
			DisposeHelper();
		}

		public unsafe int VertexCount
		{
			get
			{
				return (int)OgreNativeApi.OgreHardwareVertexBuffer_getNumVertices(
					OgreNativeApi.SharedPtrOgreHardwareVertexBuffer_Get(pRealObjectPtr));
			}
		}

		public unsafe int VertexSizeInBytes
		{
			get
			{
				return (int)OgreNativeApi.OgreHardwareVertexBuffer_getVertexSize(
					OgreNativeApi.SharedPtrOgreHardwareVertexBuffer_Get(pRealObjectPtr));
			}
		}

		/// <summary>
		/// Base disposal sits in finally, so it still runs when the helper throws.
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
