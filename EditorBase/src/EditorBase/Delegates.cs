namespace EditorBase
{
	/// <summary>
	/// Asks the host for the object under the cursor; null when there is none.
	/// </summary>
	public delegate void PickObjectByCursorDelegate( out GizmoObject obj );

	/// <summary>
	/// Raised when a gizmo edit begins, is committed or is cancelled.
	/// </summary>
	public delegate void ChangeMofidyStateDelegate();

	/// <summary>
	/// Asks the host to clone the selected objects and select the clones (a drag with Shift held).
	/// </summary>
	public delegate void CloneAndSelectObjectsDelegate();

	/// <summary>
	/// Checks the text of <see cref="OKCancelTextBoxDialog"/> on OK; false keeps the dialog open.
	/// </summary>
	public delegate bool BeforeOKDelegate( string text );
}
