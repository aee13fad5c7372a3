/*
 * Derives per-branch data from any IItem: progress counts over the items its ForEach visits, and a
 * backslash-separated path of item IDs built by walking the Parent links upward.
 */
namespace TreNotes {
    using System;
    using System.Globalization;
    using System.Windows.Forms;

    static class IItemExtensions {
        /// <summary>
        /// Progress 0 counts as not started and exactly 100 as done; every other value, including
        /// negatives or values above 100, counts as in progress.
        /// </summary>
        public static BranchStats CalculateStatistics(this IItem IntfItem) {
            BranchStats Stats = new BranchStats();
            IntfItem.ForEach((item) => {
                switch (item.Progress) {
                    case 0:
                        Stats.CountNotStarted++;
                        break;
                    case 100:
                        Stats.CountDone++;
                        break;
                    default:
                        Stats.CountInProgress++;
                        break;
                }
                
            });
            return Stats;
        }

        public static string GetFullUniquePath(this IItem IntfItem) {
            string ParentPath = String.Empty;

            if (IntfItem.Parent != null) {
                // Check if I'm the root
                ParentPath = GetFullUniquePath(IntfItem.Parent);
                // The path is built from the top down, so a root with ID 0, child 5 and grandchild
                // 12 yields "0\5\12"; invariant formatting keeps the digits the same in every
                // culture.
                return String.Format("{0}\\{1}", ParentPath, IntfItem.ItemID.ToString(NumberFormatInfo.InvariantInfo));
            } else {
                return IntfItem.ItemID.ToString(NumberFormatInfo.InvariantInfo);
            }
        }
    }
}
