/*
 * Wraps a native billboard set. The constructor stores the pointer and registers it as a movable
 * object of type BillboardSet. CreateBillboard copies engine vectors and colours into native
 * values and records each new wrapper in billboards. ReleaseUnmanaged destroys the native set and
 * empties that list.
 */
using System.Reflection;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class BillboardSet
	{
		internal unsafe BillboardSet( Ogre.BillboardSet* realObject )
		{
			this.realObject = realObject;
			Init( (Ogre.MovableObject*)realObject, MovableTypes.BillboardSet );
		}

		public unsafe Billboard CreateBillboard( Vec3 position, ColorValue color )
		{
			Ogre.Vector3 p = new Ogre.Vector3( position.X, position.Y, position.Z );
			Ogre.ColourValue c = new Ogre.ColourValue( color.Red, color.Green, color.Blue, color.Alpha );
			// Colour channels are passed in red, green, blue, alpha order; the wrapper holds the
			// native pointer that the set returned.
			Billboard billboard = new Billboard( realObject->createBillboard( p, c ) );
			billboards.Add( billboard );
			return billboard;
		}

		/// <summary>Destroys the native set with its billboards; after renderer shutdown the call is logged as fatal.</summary>
		unsafe void ReleaseUnmanaged()
		{
			// A released set has a null pointer, so repeated calls return here and the native set
			// is deleted at most once.
			if( realObject == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );
			else
				Ogre.BillboardSet.Delete( realObject );
			// Cleared even when deletion was skipped after shutdown, so nothing uses the pointer
			// again.
			realObject = null;
			// The wrappers point into the destroyed set, so they are dropped with it.
			billboards.Clear();
		}
	}
}
