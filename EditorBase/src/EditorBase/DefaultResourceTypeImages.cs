using System.Resources;
using System.Drawing;

namespace EditorBase
{
	/// <summary>
	/// Accesses images from the resource file.
	/// </summary>
	public class DefaultResourceTypeImages
	{
		/// <summary>
		/// The cast throws if the named resource exists but is not a bitmap; an unknown name yields
		/// null rather than an exception.
		/// </summary>
		public static Bitmap GetByName(string name)
		{
			ResourceManager resourceManager = Properties.Resources.ResourceManager;
			return (Bitmap)resourceManager.GetObject(name);
		}
	}
}
