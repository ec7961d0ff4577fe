/*
 * Constructs and releases the wrappers of native ribbon trails and lights. Each constructor
 * registers the native object as a movable object, and each release shuts the wrapper down and
 * clears its pointer.
 */
using System;

namespace Engine.Renderer
{
	public partial class RibbonTrail
	{
		internal unsafe RibbonTrail( Ogre.RibbonTrail* realObject )
		{
			this.realObject = realObject;
			Init( (Ogre.BillboardChain*)realObject, MovableTypes.RibbonTrail );
			// One Chain wrapper per native chain, indexed from 0.
			chains = new Chain[ realObject->chainCount ];
			for( int n = 0; n < chains.Length; n++ )
				chains[ n ] = new Chain( realObject, n );
		}

		unsafe void ReleaseUnmanaged()
		{
			chains = new Chain[ 0 ];
			Shutdown( true );
			realObject = null;
		}
	}

	public partial class RenderLight
	{
		internal unsafe RenderLight( Ogre.Light* realObject )
		{
			this.realObject = realObject;
			Init( (Ogre.MovableObject*)realObject, MovableTypes.Light );
		}

		unsafe void ReleaseNative()
		{
			Shutdown( true );
			realObject = null;
		}
	}
}
