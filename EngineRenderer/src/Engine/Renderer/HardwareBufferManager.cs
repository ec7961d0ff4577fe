#region Using directives

using System.Diagnostics;

#endregion Using directives

namespace Engine.Renderer
{
	/// <summary>
	/// Manages the creation of hardware index and vertex buffers.
	/// </summary>
	public partial class HardwareBufferManager
	{
		internal static HardwareBufferManager instance;
		/// <summary>
		/// Null until Init has run; callers must not use it before renderer startup.
		/// </summary>
		public static HardwareBufferManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Shortcut that passes false for the trailing flag of the full overload.
		/// </summary>
		public HardwareIndexBuffer CreateIndexBuffer(
			HardwareIndexBuffer.IndexType type, int indexCount, HardwareBuffer.Usage usage )
		{
			return CreateIndexBuffer( type, indexCount, usage, false );
		}

		public HardwareVertexBuffer CreateVertexBuffer(int vertexSize,
			int vertexCount, HardwareBuffer.Usage usage)
		{
			return CreateVertexBuffer( vertexSize, vertexCount, usage, false );
		}

		internal HardwareBufferManager()
		{
		}

		internal static void Init()
		{
			// Init may run only once; a second call without clearing the instance fails this
			// assertion.
			Trace.Assert( instance == null );
			instance = new HardwareBufferManager();
		}

		/// <summary>
		/// Clears the instance, so Init can run again after it.
		/// </summary>
		internal static void Shutdown()
		{
			instance = null;
		}
	}
}
