/*
 * A property-grid collection editor for lists of MapObjectCreateObject. It offers as new item
 * types every class in MapSystemWorld._MapObjectCreateObjectClasses, the same registry the
 * collection's Load uses to resolve block names.
 */
namespace Engine.MapSystem
{
    using System;
    using System.Collections.Generic;
    using Engine;
    using Engine.Utils;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    /// <summary>
	/// Defines the editor for <see cref="MapObjectCreateObjectCollection"/>.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MapObjectCreateObjectCollectionEditor : PropertyGridUtils.ModalDialogCollectionEditor
	{
		public MapObjectCreateObjectCollectionEditor()
			: base(typeof(List<MapObjectCreateObject>))
		{
		}

		/// <summary>
		/// The list is rebuilt on each call, so it reflects the registry's current contents.
		/// </summary>
		protected override Type[] CreateNewItemTypes()
		{
			var types = new List<Type>();
			foreach (var item in MapSystemWorld._MapObjectCreateObjectClasses)
				types.Add(item.typeClassType);
			return types.ToArray();
		}
	}
}
