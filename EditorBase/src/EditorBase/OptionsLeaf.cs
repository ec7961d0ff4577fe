#region Using directives

using System.Drawing;
using System.Windows.Forms;
using Engine;

#endregion

namespace EditorBase
{
	/// <summary>
	/// Represents a tab in the <see cref="OptionsDialog"/>.
	/// </summary>
	public class OptionsLeaf
	{
		/// <summary>
		/// Returning false keeps the dialog open on OK and stops every page from being applied.
		/// </summary>
		protected internal virtual bool OnIsAllowOK()
		{
			return true;
		}

		protected internal virtual void OnOK()
		{
		}

		/// <summary>
		/// Null means the tree shows this page with no image of its own.
		/// </summary>
		protected internal virtual System.Drawing.Image GetImage()
		{
			return null;
		}

	}
}
