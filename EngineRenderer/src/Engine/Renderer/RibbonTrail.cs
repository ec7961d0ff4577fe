/*
 * Wraps a native ribbon trail as a billboard chain. Chains exposes an array of Chain handles, each
 * pairing the native trail pointer with a chain index; the array starts empty.
 */
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public partial class RibbonTrail : BillboardChain
	{
		internal unsafe Ogre.RibbonTrail* realObject;
		internal Chain[] chains = new Chain[ 0 ];

		/// <summary>
		/// Represents one segment of the total trail, i.e. a separate billboard chain.
		/// </summary>
		public class Chain
		{
			internal unsafe Ogre.RibbonTrail* realRibbonTrail;
			internal int index;

			/// <summary>
			/// The handle stores only the shared native trail pointer and its index, not a separate
			/// native object.
			/// </summary>
			internal unsafe Chain( Ogre.RibbonTrail* realRibbonTrail, int index )
			{
				this.realRibbonTrail = realRibbonTrail;
				this.index = index;
			}
		}

		public Chain[] Chains
		{
			get { return chains; }
		}

		protected override void Dispose( bool dispose )
		{
			// Either branch releases the native side first, and base disposal still runs through
			// the finally if that release throws.
			if( dispose )
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}
			else
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}

		}
	}
}
