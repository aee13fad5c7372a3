namespace TreNotes
{
	/// <summary>
	/// Structure for branch statistics
	/// </summary>
	struct BranchStats
	{
		/// <summary>
		/// These are counts of items in each completion state.
		/// </summary>
		public int CountNotStarted;	// count of items
		public int CountInProgress;
		public int CountDone;
	}
}
