/*
 * Carries a viewport, set internally and exposed read-only as Source.
 */
namespace Engine.Renderer
{
	public struct RenderTargetViewportEvent
	{
		internal Viewport source;

		public Viewport Source
		{
			get { return source; }
		}
	}
}
