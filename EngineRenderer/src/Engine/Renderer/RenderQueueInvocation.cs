/*
 * Managed handle holding a native render queue invocation pointer, which is stored by the internal
 * constructor.
 */
using System.Drawing.Design;
using Engine.Utils;

namespace Engine.Renderer
{
	public class RenderQueueInvocation
	{
		internal unsafe Ogre.RenderQueueInvocation* realObject;

		///////////////////////////////////////////

		internal unsafe RenderQueueInvocation( Ogre.RenderQueueInvocation* realObject )
		{
			this.realObject = realObject;
		}
	}
}
