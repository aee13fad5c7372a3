/*
 * Orders StdItem2 items by one chosen field, breaks ties by creation time, and reverses the whole
 * result for descending order.
 */
namespace TreNotes {
    using System;
    using System.Collections.Generic;

    class ItemComparer : IComparer<StdItem2> {
        private SortType Sort;
        private bool Asc;

        public ItemComparer(SortType SortStyle, bool Ascending) {
            Sort = SortStyle;
            Asc = Ascending;
        }

        public int Compare(StdItem2 x, StdItem2 y) {
            int result = 0;

            // SortType values without a case here, such as Manual, leave result at 0, so the
            // creation-time tie-break alone decides.
            switch (Sort) {
                case SortType.Name:
                    result = x.Name.CompareTo(y.Name);
                    break;
                case SortType.Priority:
                    if (x.Priority < y.Priority) {
                        result = -1;
                    } else if (x.Priority > y.Priority) {
                        result = 1;
                    }
                    break;
                case SortType.Category:
                    // A missing category compares as an empty name, so uncategorised items sort
                    // before named ones when ascending.
                    string left = (x.Category == null) ? String.Empty : x.Category.Name;
                    string right = (y.Category == null) ? String.Empty : y.Category.Name;
                    result = left.CompareTo(right);
                    break;
                case SortType.Progress:
                    if (x.Progress < y.Progress) {
                        result = -1;
                    } else if (x.Progress > y.Progress) {
                        result = 1;
                    }
                    break;
                case SortType.DueDate:
                    // Items with no due date are treated as the latest possible date, so they come last.
                    result = DateTime.Compare(x.TaskDate ?? DateTime.MaxValue, y.TaskDate ?? DateTime.MaxValue);
                    break;
                case SortType.CreatedDate:
                    result = DateTime.Compare(x.CreatedTime, y.CreatedTime);
                    break;
            }

            // Equal keys fall back to CreatedTime so they still get a definite order, e.g. two
            // priority-3 items list oldest first.
            if (result == 0) {
                result = DateTime.Compare(x.CreatedTime, y.CreatedTime);
            }
            // Negating after the tie-break means that descending order also lists newer items
            // first among equal keys.
            if (!Asc) {
                result = -result;
            }
            return result;
        }
    }
}
