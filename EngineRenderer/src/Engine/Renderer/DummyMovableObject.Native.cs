using System.Reflection;

namespace Engine.Renderer
{
	public partial class DummyMovableObject
	{
		internal unsafe DummyMovableObject( OgreDummyMovableObject* realObject )
		{
			this.realObject = realObject;
			Init( (Ogre.MovableObject*)realObject, MovableTypes.Dummy );
		}

		/// <summary>Frees the native object once; after renderer shutdown the call is logged as fatal.</summary>
		unsafe void DestroyObjectOfRendererDummy()
		{
			if( realObject == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );
			else
				Ogre.NativeHeap.Delete( realObject );
			realObject = null;
		}
	}
}
