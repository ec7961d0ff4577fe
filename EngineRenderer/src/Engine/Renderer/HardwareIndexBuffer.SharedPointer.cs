namespace Engine.Renderer
{
	public partial class HardwareIndexBuffer
	{
		/// <summary>True when this wrapper made the shared pointer (HardwareBufferManager) and frees it.</summary>
		internal bool ownsPointer;

		/// <summary>Wraps a native shared pointer, e.g. the one inside IndexData, without owning it.</summary>
		internal unsafe HardwareIndexBuffer( Ogre.HardwareIndexBufferSharedPtr* pointer )
		{
			pRealObjectPtr = pointer;
			Init( (Ogre.HardwareBuffer*)pointer->get() );
		}

		unsafe void DisposeHelper()
		{
			if( pRealObjectPtr != null && ownsPointer )
			{
				pRealObjectPtr->setNull();
				Ogre.NativeHeap.Delete( pRealObjectPtr );
			}
			pRealObjectPtr = null;
		}
	}
}
