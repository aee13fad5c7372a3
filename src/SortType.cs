using System;

namespace TreNotes
{
	/// <summary>
	/// Defines the various types of sorting possible
	/// </summary>
	enum SortType
	{
		/// <summary>
		/// Sorts by name alphabetically
		/// </summary>
		Name = 0,
		
		/// <summary>
		/// Sorts by priority in descending alphabetical orer
		/// </summary>
		Priority = 1,
		
		/// <summary>
		/// Sorts by category in alphabetical order
		/// </summary>
		Category = 2,
		
		/// <summary>
		/// Sorts by progress value in numerical order ascending
		/// </summary>
		Progress = 3,
		
		/// <summary>
		/// Sorts by due date chronologically ascending.  Items with no dates
		/// are last in the order
		/// </summary>
		DueDate = 4,
		
		/// <summary>
		/// Sorts by created date chronologically ascending.
		/// </summary>
		CreatedDate = 5,
		
		/// <summary>
		/// Items are in the order specified by the previous drag and drop operation of items.
		/// </summary>
		Manual = 15
	}
}
