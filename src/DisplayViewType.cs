namespace TreNotes
{
	enum DisplayViewType
	{
		/// <summary>
		/// The values are fixed numbers, so keep them stable.
		/// </summary>
		DefaultView = 0,    // by the hierarchy
		GroupView = 1		// items sorted or grouped by various criteria
	}
}
