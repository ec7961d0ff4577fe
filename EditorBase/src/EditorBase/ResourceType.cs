using System.Drawing;

namespace EditorBase
{
	/// <summary>
	/// A kind of resource file that the editor can choose, known by its file extensions.
	/// </summary>
	public class ResourceType
	{
		string name;
		string[] extensions;
		Image icon;

		/// <param name="extensions">The extensions, without the dot.</param>
		/// <param name="icon">The tree icon of its files; may be null.</param>
		public ResourceType( string name, string[] extensions, Image icon )
		{
			this.name = name;
			this.extensions = extensions;
			this.icon = icon;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The extensions, without the dot.
		/// </summary>
		public string[] Extensions
		{
			get { return extensions; }
		}

		public Image Icon
		{
			get { return icon; }
		}

		public override string ToString()
		{
			return name;
		}
	}
}
