/*
 * Models a node in a tree of items that owns an ordered list of children and keeps each child's
 * Parent and Level in step when children are added or inserted. Add, Insert, Remove and RemoveAt
 * call the virtual UpdateStatus hook after changing the list, so subclasses can react to changes
 * in structure. Each instance draws a random Key from one shared Random; the Key serves as its
 * hash code and as the path segment in GetFullUniquePath. Restore and Store read and write only
 * the item's own fields, not its children, in the same order: icon, name, level, flags, sort type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DordeLin.Extensions;


namespace TreNotes
{
    class BasicItem : IComparable<BasicItem>
    {
        #region Constants
        /// <summary>
        /// Icon index used on restore for a StdItem whose stored icon is below 800, and on save for
        /// an icon above 1042 when the file version is 600 or lower.
        /// </summary>
        public const short DefaultIcon = 826;
        #endregion Constants

        #region Protected properties
        /// <summary>
        /// Drawn in the constructor and drawn again in Restore, so an item's hash code changes when
        /// it is restored.
        /// </summary>
        protected int Key;
        protected int level;
        protected List<BasicItem> Children;
        protected string name;
        /// <summary>
        /// One generator shared by all instances, so every key comes from a single sequence.
        /// </summary>
        protected static Random KeyGen = new Random();
        #endregion Protected properties

        #region Public properties
        public short IconIndex { get; set; }

        /// <summary>
        /// The setter turns null into an empty string; Restore writes the field directly, which is
        /// how it can see a null from the stream.
        /// </summary>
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

        public bool Deleted { get; set; }

        public bool Expanded { get; set; }

        public bool SortAscending { get; set; }

        public SortType ChildrenSort { get; set; }

        public BasicItem Parent { get; set; }

        public int FileID { get; set; }

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
                // The child's own setter recurses, so a child gets value + 1 and a grandchild
                // value + 2.
                Children.ForEach(item => item.Level = value + 1);
            }
        }
        #endregion Public properties

        #region List initialisers
        public BasicItem()
        {
            Key = KeyGen.Next();

            Children = new List<BasicItem>();
            Parent = null;
            ChildrenSort = SortType.Manual;
            SortAscending = true;
        }

        public BasicItem(short iconIndex, string name)
            : this()
        {
            IconIndex = iconIndex;
            if (name == null)
            {
                Name = string.Empty;
            }
            else
            {
                Name = name;
            }
        }
        #endregion List initialisers

        #region Utility functions
        public override int GetHashCode()
        {
            return Key;
        }
        #endregion

        #region Public item methods
        public IEnumerable<BasicItem> GetChildren()
        {
            return Children;
        }

        public void Add(BasicItem item)
        {
            // Parent and Level, and through Level the whole subtree, are set before the item is
            // appended; the item is not removed from any earlier parent's list.
            item.Parent = this;
            item.Level = Level + 1;
            Children.Add(item);
            UpdateStatus();
        }

        public void Insert(int index, BasicItem item)
        {
            // An index equal to Count is allowed and appends; a negative or larger index throws
            // before anything changes.
            if ((index < 0) || (index > Children.Count))
            {
                throw new ArgumentOutOfRangeException();
            }

            item.Parent = this;
            item.Level = Level + 1;
            Children.Insert(index, item);
            UpdateStatus();
        }

        public int IndexOf(BasicItem item)
        {
            return Children.IndexOf(item);
        }

        public void Remove(BasicItem item)
        {
            // Parent is cleared even when item is not in this list, in which case List.Remove does
            // nothing.
            item.Parent = null;
            Children.Remove(item);
            UpdateStatus();
        }

        public void RemoveAt(int index)
        {
            // An invalid index throws from the indexer here, before Parent or the list is touched.
            Children[index].Parent = null;
            Children.RemoveAt(index);
            UpdateStatus();
        }

        public void Clear()
        {
            // Unlike Remove and RemoveAt, this leaves each removed child's Parent set and does not
            // call UpdateStatus.
            Children.Clear();
        }
        #endregion

        #region Comparison methods
        public int CompareTo(BasicItem rhs)
        {
            // Orders by Name using string.CompareTo, which compares by culture.
            return Name.CompareTo(rhs.Name);
        }
        #endregion Comparison methods

        public string GetFullPath()
        {
            // Recurses to the root first, so a root "Home" with child "Jobs" gives Home\Jobs.
            if (Parent != null)
            {
                // Add our parent's path first
                return Parent.GetFullPath() + "\\" + Name;
            }
            else
            {
                return Name;
            }
        }

        public string GetFullUniquePath()
        {
            // Same recursion as GetFullPath, but each segment is the item's Key, so siblings with
            // equal names still get distinct paths as long as their keys differ.
            if (Parent != null)
            {
                // Add our parent's path first
                return Parent.GetFullUniquePath() + "\\" + GetHashCode().ToString();
            }
            else
            {
                return GetHashCode().ToString();
            }
        }

        #region Virtual functions
        /// <summary>
        /// Called after each Add, Insert, Remove and RemoveAt; subclasses override it to
        /// recalculate state.
        /// </summary>
        public virtual void UpdateStatus()
        {
            // Default does nothing
        }

        //
        // Recalculate the statistics for this branch
        //
        public virtual BranchStats CalculateStatistics()
        {
            BranchStats Stats = new BranchStats();
            // Counts only direct children, and each child is cast to StdItem, so every child must
            // be one. Example: children at 0, 40 and 100 give one not started, one in progress and
            // one done.
            Children.ForEach(item =>
            {
                switch (((StdItem)item).Progress)
                {
                    case 0:         // not done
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
        #endregion

        //
        // Read from a file stream:
        //
        public BasicItem(BinaryReader Reader, int Version)
            : this()
        {
            // Runs after this(), so the list and defaults exist; Restore then replaces the Key
            // that this() drew.
            Restore(Reader, Version);
        }


        /// <summary>
        /// Packed into one Int32 in the stream: 1 for Expanded, 2 for SortAscending, so both set
        /// gives 3.
        /// </summary>
        [Flags]
        protected enum ItemFlags
        {
            FlagExpanded = 1,
            FlagSortAsc = 2,
        }

        #region Binary reader and writer
        public bool Restore(BinaryReader Reader, int Version)
        {
            Key = KeyGen.Next();
            IconIndex = Reader.ReadInt16();
            // Only an exact StdItem gets the replacement; subclasses keep the stored icon.
            if ((IconIndex < 800) && (this.GetType() == typeof(StdItem)))
            {
                IconIndex = DefaultIcon;
            }

            // The field is read first, since the Name setter turns null into an empty string.
            name = Reader.RestoreString();
            // Only a null from the stream becomes the placeholder; an empty string is kept as it
            // is.
            if (name == null)
            {
                Name = "<Blank Name>";
            }

            // Assigned to the field, so no children are relevelled here.
            level = Reader.ReadInt32();

            // Expanded / sort order
            ItemFlags Flags = (ItemFlags)Reader.ReadInt32();
            Expanded = ((Flags & ItemFlags.FlagExpanded) == ItemFlags.FlagExpanded);
            SortAscending = ((Flags & ItemFlags.FlagSortAsc) == ItemFlags.FlagSortAsc);

            // Child sort order
            int SortTypeInt = Reader.ReadInt16();
            // A code below zero or above Manual's value falls back to Manual.
            if ((SortTypeInt < 0) ||
                (SortTypeInt > (int)SortType.Manual))
            {
                SortTypeInt = (int)SortType.Manual;
            }
            ChildrenSort = (SortType)SortTypeInt;

            // Fix problem with 5.0 and 1.0 beta files
            if ((Version == 500) && (ChildrenSort == SortType.CreatedDate))
            {
                ChildrenSort = SortType.Manual;
            }

            // Stream failures surface as exceptions from the reader, not as a false result.
            return true;
        }

        public bool Store(BinaryWriter Writer, int Version)
        {
            short IconIndexSave = IconIndex;
            // Only the written value is downgraded; IconIndex on the item is unchanged. Example:
            // icon 1100 writes DefaultIcon at version 600 and 1100 at version 601.
            if ((Version <= 600) && (IconIndexSave > 1042))
            {
                IconIndexSave = DefaultIcon;
            }
            Writer.Write(IconIndexSave);

            Writer.StoreString(Name);
            Writer.Write(Level);

            int Flags = 0;
            if (Expanded)
            {
                Flags |= (int)ItemFlags.FlagExpanded;
            }
            if (SortAscending)
            {
                Flags |= (int)ItemFlags.FlagSortAsc;
            }
            Writer.Write(Flags);
            // Written as Int16 to match the ReadInt16 in Restore.
            Writer.Write((short)ChildrenSort);

            return true;
        }
        #endregion
    }
}
