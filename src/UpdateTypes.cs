namespace TreNotes
{
	/// <summary>
	/// Defines the different options for updating an item.
	/// </summary>
	enum UpdateTypes
	{
		/// <summary>
		/// Explicit numbers, which may be persisted, so keep them stable.
		/// </summary>
		ProgressUpdate = 0,     // update data relating to progress
		DefaultUpdate = 1	// update all data
	}
}
