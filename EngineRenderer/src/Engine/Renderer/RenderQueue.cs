/*
 * Managed handle holding a native render queue pointer, which only the internal constructor sets.
 */
using System.Drawing.Design;
using Engine.Utils;

namespace Engine.Renderer
{
	public class RenderQueue
	{
		internal unsafe Ogre.RenderQueue* realObject;

		///////////////////////////////////////////

		internal unsafe RenderQueue( Ogre.RenderQueue* realObject )
		{
			this.realObject = realObject;
		}
	}
}
