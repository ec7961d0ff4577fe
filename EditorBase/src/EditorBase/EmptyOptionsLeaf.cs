namespace EditorBase
{
	/// <summary>
	/// A non-modifiable string in OptionsForm.
	/// </summary>
	public class EmptyOptionsLeaf : OptionsLeaf
	{
		string displayName;

		public EmptyOptionsLeaf( string displayName )
		{
			this.displayName = displayName;
		}

		/// <summary>
		/// The options tree shows this text as the entry's label, so it is returned unchanged,
		/// including when null.
		/// </summary>
		public override string ToString()
		{
			return displayName;
		}
	}
}
