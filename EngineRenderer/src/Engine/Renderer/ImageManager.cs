/*
 * Declares an empty internal constructor, so creation through it stays within this assembly.
 */
namespace Engine.Renderer
{
	public partial class ImageManager
	{
		internal ImageManager()
		{
		}
	}

}
