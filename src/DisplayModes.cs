namespace TreNotes
{
	enum DisplayModes
	{
		/// <summary>
		/// The values are fixed numbers and may be persisted, so keep them stable.
		/// </summary>
		Standard = 0,   // no check boxes
		CheckSelection = 1,
		ItemSelection = 2
	}
}
