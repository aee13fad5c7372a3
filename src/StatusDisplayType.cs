namespace TreNotes
{
	/// <summary>
	/// Defines the way the list manifests completion status
	/// </summary>
	enum StatusDisplayType
	{
		/// <summary>
		/// Explicit numbers, which may be persisted, so keep them stable.
		/// </summary>
		None = 0,
		CheckBox = 1,
		ProgressBar = 2
	}
}
