/*
 * Explicit numeric codes, one per file-level setting such as the root title, sort options and view
 * flags; values run 1 to 17 without gaps.
 */
namespace TreNotes
{
	enum ValueCodes
	{
		RootTitleValue = 1,		// any value and data type
		OtherSortValue = 2,
		OtherSortAscendingValue = 3,
		ShowDueDateValue = 4,
		HideCompletedValue = 5,
		ShowNoteValue = 6,
		ShowStatisticsValue = 7,
		ShowPriorityValue = 8,
		NoteTypeValue = 9,
		HideNoStatusValue = 10,
		HideCheckBoxValue = 11,
		HideProgressBarValue = 12,
		LastSelectionValue = 13,
		ViewValue = 14,
		RootSortValue = 15,
		RootSortAscendingValue = 16,
		DetailGroupingValue = 17
	}
}
