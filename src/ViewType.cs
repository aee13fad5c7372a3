namespace TreNotes
{
	/// <summary>
	/// Defines the organising mechanism for presenting the items
	/// </summary>
	enum ViewType
	{
		/// <summary>
		/// The standard organising mechanism whereby items  are organised by 
		/// hierarchy - presents the tree hierarchy and therefore there is no
		/// additional organisational display mode
		/// </summary>
		DefaultView = 0,
		
		/// <summary>
		/// Presents lists of items by category with the category as title of the list
		/// </summary>
		CategoryView = 1,
		
		/// <summary>
		/// Presents lists of items by due date with the due date range as the title of the list.  if
		/// no due date exists for an item, it is not included in 
		/// </summary>
		DueDateView = 2,
		
		/// <summary>
		/// Presents lists of items by prirority with the priority as title of the list
		/// </summary>
		PriorityView = 3,
		
		/// <summary>
		/// Presents lists of items by percentage complete with the completion range as the title of the list
		/// </summary>
		ProgressView = 4,
		
		/// <summary>
		/// Presents lists of items by date completed with the date completed range as the title of the list
		/// </summary>
		CompletionDateView = 5,

		/// <summary>
		/// Presents lists of items by tag 
		/// </summary>
		TagView = 6
	}
}
