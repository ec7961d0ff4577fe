/*
 * Wraps a native dummy movable object. Disposal releases the native dummy before the base class
 * disposes. The finally blocks make base disposal run even if that release throws.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	/// <summary>
	/// A dummy of the movable object class for internal use.
	/// </summary>
	public partial class DummyMovableObject : MovableObject
	{
		unsafe internal OgreDummyMovableObject* realObject;

		void ClrNativeDestructor()
		{
			DestroyObjectOfRendererDummy();
		}

		protected override void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if( disposing )
			{
				try
				{
					DestroyObjectOfRendererDummy();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				try
				{
					DestroyObjectOfRendererDummy();
				}
				finally
				{
					base.Dispose( false );
				}
			}
		}
	}
}
