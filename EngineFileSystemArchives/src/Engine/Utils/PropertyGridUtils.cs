using System;
using System.ComponentModel.Design;

namespace Engine.Utils
{
	public static class PropertyGridUtils
	{
		/// <summary>
		/// Set while a property's drop-down editing control is shown.
		/// </summary>
		public static bool EditValueDropDownControlCreated { get; set; }

		/// <summary>
		/// Base of the collection editors that edit a list property in a modal dialog.
		/// </summary>
		public class ModalDialogCollectionEditor : CollectionEditor
		{
			public ModalDialogCollectionEditor( Type type )
				: base( type )
			{
			}
		}
	}
}
