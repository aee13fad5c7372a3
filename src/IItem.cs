using System;
using System.Collections.Generic;

namespace TreNotes
{
	/// <summary>
	/// A tree node that is also the list of its own StdItem2 children, so a foreach visits only the
	/// direct children.
	/// </summary>
	interface IItem : IList<StdItem2>
	{
		long ItemID { get; set; }

		string Name { get; set; }
		
		/// <summary>
		/// Determine children sorting mechanism
		/// </summary>
		bool SortAscending { get; set; }
		
		/// <summary>
		/// Determine the children sorting type
		/// </summary>
		SortType ChildrenSort { get; set; }

		int IconIndex { get; set; }

		IItem Parent { get; set; }

		int Level { get; set; }

		bool Expanded { get; set; }

		void Sort(IComparer<StdItem2> SortComparer);
		void ForEach(Action<StdItem2> action);
		void UpdateStatus();
	}
}
