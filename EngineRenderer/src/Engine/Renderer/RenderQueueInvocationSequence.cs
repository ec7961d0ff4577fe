/*
 * Wraps a native render queue invocation sequence pointer together with a managed list of
 * invocation wrappers. The constructor starts that list empty and does not fill it from the native
 * sequence.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using Engine.Utils;

namespace Engine.Renderer
{
	public class RenderQueueInvocationSequence
	{
		internal unsafe Ogre.RenderQueueInvocationSequence* realObject;
		internal List<RenderQueueInvocation> invocations;

		///////////////////////////////////////////

		internal unsafe RenderQueueInvocationSequence( Ogre.RenderQueueInvocationSequence* realObject )
		{
			this.realObject = realObject;
			invocations = new List<RenderQueueInvocation>();
		}
	}
}
