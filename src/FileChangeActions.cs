namespace TreNotes
{
	/// <summary>
	/// Defines the corrective action to take when an external change is detected
	/// </summary>
	enum FileChangeActions
	{
		/// <summary>
		/// One of these is chosen as the response to an external change.
		/// </summary>
		Overwrite,
		SaveAs,
		Reload,
		Cancel
	}
}
