/*
 * Models a task-like tree node that carries display settings, task dates, a note, a category, tags
 * and links, and exposes its direct children through IList<StdItem2>. Adding, inserting or
 * removing a child sets the child's Parent and Level and calls UpdateStatus. UpdateStatus, when
 * AutoUpdate is on and children exist, recomputes this item's progress as the average of its
 * children, then asks the Parent to update as well. Setting Progress stamps or clears
 * CompletedTime and triggers the same recalculation. Items are built empty, copied as a template
 * from another item, cloned, or loaded from a SQLite row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DordeLin.Utilities;
using DordeLin.Extensions;
using System.Linq;

namespace TreNotes
{
    class StdItem2 : IItem, IList<StdItem2>, IComparable<StdItem2>, ICloneable
    {
        /// <summary>
        /// Holds the direct children only; the IList members below read and write this list.
        /// </summary>
        protected List<StdItem2> SubItems;
        protected int level;
        protected string name;
        /// <summary>
        /// UpdateStatus writes this field directly, bypassing the Progress setter, so an averaged
        /// value leaves CompletedTime unchanged.
        /// </summary>
        private int progress;

        /// <summary>
        /// Set to -1 by the constructors that build items in code; the SQLite constructor reads the
        /// stored ID.
        /// </summary>
        public long ItemID { get; set; }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (value == null)
                {
                    name = string.Empty;
                }
                else
                {
                    name = value;
                }
            }
        }

        public bool SortAscending { get; set; }

        public SortType ChildrenSort { get; set; }

        public int IconIndex { get; set; }

        public IItem Parent { get; set; }

        public bool Expanded { get; set; }

        #region Public item-operation methods
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
                // The children's setters recurse, so a child gets value + 1 and a grandchild value
                // + 2.
                SubItems.ForEach(item => item.Level = value + 1);
            }
        }

        public void UpdateStatus()
        {
            // Uses integer division: children at 30, 50 and 100 give 180 / 3 = 60, and 10, 10, 15
            // give 35 / 3 = 11. With no children or AutoUpdate off, the stored progress is kept.
            if (AutoUpdate && (SubItems.Count > 0))
            {
                var total = SubItems.Sum(item => item.Progress);
                progress = total / SubItems.Count;
            }
            // The Parent is asked to update in either case, so the change can carry further up the
            // tree.
            if (Parent != null)
            {
                Parent.UpdateStatus();
            }
        }

        #region IList-emulating methods
        public void ForEach(Action<StdItem2> action)
        {
            SubItems.ForEach(action);
        }

        public void Sort(IComparer<StdItem2> SortComparer)
        {
            // Sorts in place; membership does not change, so Parent and Level need no update.
            SubItems.Sort(SortComparer);
        }
        #endregion
        #endregion
        #region Core properties
        public int Priority { get; set; }

        public Color TextColour { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool ShowIcon { get; set; }

        public StatusDisplayType StatusType { get; set; }

        public bool AutoUpdate { get; set; }

        public int Progress
        {
            get
            {
                return progress;
            }

            set
            {
                progress = value;

                // Only exactly 100 stamps CompletedTime with local now; any other value clears it.
                if (progress == 100)
                {
                    CompletedTime = DateTime.Now;
                }
                else
                {
                    CompletedTime = null;
                }

                // When AutoUpdate is on and children exist, the value just set is overwritten at
                // once by their average, while CompletedTime keeps the value chosen above.
                UpdateStatus();
            }
        }

        public DateTime? TaskDate { get; set; }

        public string TaskDuration { get; set; }

        public int? DurationType { get; set; }

        public DateTime? ReminderDate { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? CompletedTime { get; set; }

        public string Note { get; set; }

        public ItemCategory Category { get; set; }

        public List<LinkItem2> Links { get; private set; }

        public bool HasLinks()
        {
            return (Links.Count > 0);
        }

        public List<ItemTag> Tags { get; private set; }

        public bool Deleted { get; set; }
        #endregion Core properties

        #region List initialisers
        /// <summary>
        /// TemplateItem's constructors run this one implicitly, so its defaults also hold for
        /// templates: ID -1, empty lists, no Parent, Priority 10 and CreatedTime in local time.
        /// </summary>
        public StdItem2()
        {
            ItemID = -1;
            ChildrenSort = SortType.Manual;
            SortAscending = true;
            Parent = null;
            Deleted = false;

            SubItems = new List<StdItem2>();
            Links = new List<LinkItem2>();

            CreatedTime = HiResDateTime.UtcNow.ToLocalTime();
            ShowIcon = true;
            Priority = 10;
            IconIndex = ItemIcons.DefaultIcon;
            Name = string.Empty;
            TextColour = StdColours.DefaultColour;
            StatusType = StatusDisplayType.CheckBox;
            Tags = new List<ItemTag>();
            Category = null;
        }

        /// <summary>
        /// Copies appearance and sort settings only. The new item gets ID -1, a fresh CreatedTime
        /// and no children, links or tags; Progress, dates, Note, AutoUpdate and Expanded keep
        /// their defaults, and Parent stays null.
        /// </summary>
        public StdItem2(StdItem2 BasedOnItem)
        {
            ItemID = -1;
            Name = BasedOnItem.Name;
            ChildrenSort = BasedOnItem.ChildrenSort;
            SortAscending = BasedOnItem.SortAscending;
            Deleted = false;

            SubItems = new List<StdItem2>();
            Links = new List<LinkItem2>();

            CreatedTime = HiResDateTime.UtcNow.ToLocalTime();
            ShowIcon = BasedOnItem.ShowIcon;
            Priority = BasedOnItem.Priority;
            IconIndex = BasedOnItem.IconIndex;
            TextColour = BasedOnItem.TextColour;
            StatusType = BasedOnItem.StatusType;
            Bold = BasedOnItem.Bold;
            Italic = BasedOnItem.Italic;

            // Clone the category too
            if (BasedOnItem.Category != null)
            {
                // Cloned, so changes to the new item's category do not reach the source item.
                Category = (ItemCategory)BasedOnItem.Category.Clone();
            }

            Tags = new List<ItemTag>();
        }
        #endregion List initialisers

        #region Database-loading method
        public StdItem2(System.Data.SQLite.SQLiteDataReader reader)
        {
            Parent = null;

            SubItems = new List<StdItem2>();
            Links = new List<LinkItem2>();
            Tags = new List<ItemTag>();

            ItemID = reader.GetInt64(reader.GetOrdinal("ItemID"));
            Name = reader.GetString(reader.GetOrdinal("Name"));
            // Assigned to the field, since a freshly loaded item has no children to relevel.
            level = reader.GetInt32(reader.GetOrdinal("Level"));
            IconIndex = reader.GetInt32(reader.GetOrdinal("Icon"));
            Priority = reader.GetInt32(reader.GetOrdinal("Priority"));
            TextColour = Color.FromArgb(reader.GetInt32(reader.GetOrdinal("Colour")));
            Bold = reader.GetBoolean(reader.GetOrdinal("Bold"));
            Italic = reader.GetBoolean(reader.GetOrdinal("Italic"));
            ShowIcon = reader.GetBoolean(reader.GetOrdinal("ShowIcon"));
            StatusType = (StatusDisplayType)reader.GetInt32(reader.GetOrdinal("StatusType"));
            AutoUpdate = reader.GetBoolean(reader.GetOrdinal("AutoUpdate"));
            // Goes through the setter, which stamps or clears CompletedTime; CompletedTime is read
            // afterwards, so the stored value replaces the stamp. Reading it first would leave the
            // load time on completed items.
            Progress = reader.GetInt32(reader.GetOrdinal("Progress"));
            TaskDate = reader.GetDateTimeEx(reader.GetOrdinal("TaskDate"));
            TaskDuration = reader.GetStringEx(reader.GetOrdinal("TaskDuration"));
            DurationType = reader.GetInt32Ex(reader.GetOrdinal("DurationType"));
            ReminderDate = reader.GetDateTimeEx(reader.GetOrdinal("ReminderDate"));
            Expanded = reader.GetBoolean(reader.GetOrdinal("Expanded"));
            ChildrenSort = (SortType)reader.GetInt32(reader.GetOrdinal("ChildrenSort"));
            SortAscending = reader.GetBoolean(reader.GetOrdinal("SortAscending"));
            CreatedTime = reader.GetDateTime(reader.GetOrdinal("CreatedTime"));
            CompletedTime = reader.GetDateTimeEx(reader.GetOrdinal("CompletedTime"));
            Note = reader.GetStringEx(reader.GetOrdinal("Note"));

            int CategoryIDOrdinal = reader.GetOrdinal("CategoryID");
            // A category is built only when CategoryID is not NULL, and CategoryName is then read
            // with GetString, so it must hold a value for those rows.
            if (!reader.IsDBNull(CategoryIDOrdinal))
            {
                Category = new ItemCategory(reader.GetInt64(CategoryIDOrdinal), reader.GetString(reader.GetOrdinal("CategoryName")));
            }
        }
        #endregion Database-loading method

        #region Public item methods
        public void SetReminderTime(DateTime date, DateTime time)
        {
            // Takes the day from date and the hour and minute from time; seconds are fixed at 1
            // and milliseconds at 0, so a time of 14:27:55 gives 14:27:01 on date's day.
            ReminderDate = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, 1);
        }
        #endregion

        #region Comparison methods
        public int CompareTo(StdItem2 other)
        {
            return Name.CompareTo(other.Name);
        }
        #endregion Comparison methods

        #region IList-emulating methods

        public int IndexOf(StdItem2 item)
        {
            return SubItems.IndexOf(item);
        }

        public void Insert(int index, StdItem2 item)
        {
            // An index equal to Count appends; anything outside 0 to Count throws before the list
            // changes.
            if ((index < 0) || (index > SubItems.Count))
            {
                throw new ArgumentOutOfRangeException();
            }

            item.Parent = this;
            item.Level = Level + 1;
            SubItems.Insert(index, item);
            UpdateStatus();
        }

        public void RemoveAt(int index)
        {
            SubItems[index].Parent = null;
            SubItems.RemoveAt(index);
            UpdateStatus();
        }

        public StdItem2 this[int index]
        {
            get
            {
                return SubItems[index];
            }

            set
            {
                // Unlike Add and Insert, the setter replaces the slot without setting Parent or
                // Level and without calling UpdateStatus.
                SubItems[index] = value;
            }
        }

        public void Add(StdItem2 item)
        {
            item.Parent = this;
            item.Level = Level + 1;
            SubItems.Add(item);
            UpdateStatus();
        }

        public void Clear()
        {
            // Drops all children without clearing their Parent and without calling UpdateStatus,
            // so progress keeps its last value.
            SubItems.Clear();
        }

        public bool Contains(StdItem2 item)
        {
            return SubItems.Contains(item);
        }

        public void CopyTo(StdItem2[] array, int arrayIndex)
        {
            SubItems.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return SubItems.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(StdItem2 item)
        {
            // Parent is cleared and UpdateStatus runs even when item was not a child; the result
            // reports whether it was.
            item.Parent = null;
            var result = SubItems.Remove(item);
            UpdateStatus();
            return result;
        }

        public System.Collections.Generic.IEnumerator<StdItem2> GetEnumerator()
        {
            return SubItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return SubItems.GetEnumerator();
        }
        #endregion IList-emulating methods

        #region Utility functions
        public object Clone()
        {
            // Copies this item's own values, not its children, ItemID, CreatedTime, Deleted or
            // Parent, which keep the defaults of a new item.
            var clone = new StdItem2();

            clone.IconIndex = IconIndex;
            clone.Name = Name;
            clone.ChildrenSort = ChildrenSort;
            clone.SortAscending = SortAscending;
            clone.Expanded = Expanded;
            clone.TaskDuration = TaskDuration;
            clone.DurationType = DurationType;
            clone.TextColour = TextColour;
            // Set through the setter, so a clone of an item at 100 gets a new CompletedTime rather
            // than the original's.
            clone.Progress = Progress;
            clone.StatusType = StatusType;
            clone.ShowIcon = ShowIcon;
            clone.AutoUpdate = AutoUpdate;
            clone.Italic = Italic;
            clone.Bold = Bold;
            if (Category != null)
            {
                clone.Category = (ItemCategory)Category.Clone();
            }
            clone.Priority = Priority;
            clone.TaskDate = TaskDate;
            clone.ReminderDate = ReminderDate;
            clone.Note = Note;

            foreach (ItemTag tag in Tags)
            {
                // Tags are shared with the original, while links below are cloned one by one.
                clone.Tags.Add(tag);
            }

            foreach (LinkItem2 link in Links)
            {
                clone.Links.Add((LinkItem2)link.Clone());
            }

            return clone;
        }
        #endregion
    }
}
