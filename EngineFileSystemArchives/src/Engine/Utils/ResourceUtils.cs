namespace Engine.Utils
{
	/// <summary>
	/// Resource choosing for property-grid editors (EngineRenderer's EditorMaterialUITypeEditor).
	/// The editor application sets UITypeEditorEditValue to its resource chooser.
	/// </summary>
	public static class ResourceUtils
	{
		public delegate bool UITypeEditorEditValueDelegate( string resourceType, ref string fileName, object owner );

		public static UITypeEditorEditValueDelegate UITypeEditorEditValue;

		/// <summary>Lets the user choose a resource file; false when nothing was chosen or no chooser is set.</summary>
		public static bool DoUITypeEditorEditValueDelegate( string resourceType, ref string fileName, object owner )
		{
			return UITypeEditorEditValue != null && UITypeEditorEditValue( resourceType, ref fileName, owner );
		}
	}
}
