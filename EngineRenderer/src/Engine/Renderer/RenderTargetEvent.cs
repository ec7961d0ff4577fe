/*
 * Carries a render target, set internally and exposed read-only as Source.
 */
namespace Engine.Renderer
{
	public struct RenderTargetEvent
	{
		internal RenderTarget source;

		public RenderTarget Source
		{
			get { return source; }
		}
	}
}
