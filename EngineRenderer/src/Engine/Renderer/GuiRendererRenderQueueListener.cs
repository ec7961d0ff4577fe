/*
 * Forwards render queue events to a GuiRenderer, which draws its screen output when the overlay
 * group starts.
 */
#region Using directives


#endregion

namespace Engine.Renderer
{
	class GuiRendererRenderQueueListener : RenderQueueListener
	{
		GuiRenderer owner;

		public GuiRendererRenderQueueListener( GuiRenderer owner )
		{
			this.owner = owner;
		}

		protected override void OnRenderQueueStarted( RenderQueueGroupID queueGroupId,
			string invocation, ref bool skipThisInvocation )
		{
			// Every other queue group is ignored.
			if( queueGroupId == RenderQueueGroupID.Overlay )
				owner.ScreenRenderFromListener();
		}
	}
}
