#pragma warning disable CA1001
#pragma warning disable RCS1036

namespace TreNotes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;
    using System.Drawing;
    using DordeLin.Extensions;
    using System.Linq;

    #endregion

    /// <summary>
    /// A standard tree item
    /// </summary>
    internal class StdItem : BasicItem, IComparable<StdItem>, ICloneable
    {
        /// <summary>
        /// Number of time types
        /// </summary>
        public const int NumTimeTypes = 5;

        /// <summary>
        /// Number of priorities
        /// </summary>
        public const int NumPriority = 20;

        // Flags
        private const int FlagShowIcon = 0x01;
        /// <summary>
        /// These bits are stored in the item's flags Int32. Store and RestoreStdItemData must use
        /// the same values.
        /// </summary>
        private const int FlagAutoStatus = 0x02;
        private const int FlagItalic = 0x04;
        private const int FlagBold = 0x10;

        /// <summary>
        /// Reminder time
        /// </summary>
        private DateTime reminderTime;

        /// <summary>
        /// Progress value
        /// </summary>
        private short progress;

        /// <summary>
        /// Gets and sets the Category this node belongs to
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets an associated time for the item (i.e. time to meet)
        /// </summary>
        public string TaskTime { get; set; }

        /// <summary>
        /// Gets or sets the type of time - Minute/Hour/Day/Week/Month
        /// </summary>
        public short TimeType { get; set; }

        /// <summary>
        /// Gets or sets the colour of the text
        /// </summary>
        public Color Colour { get; set; }

        /// <summary>
        /// Gets or sets the time and date the item was created
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// Gets or sets when this task is due
        /// </summary>
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Gets or sets the priority of the items (1-20)
        /// </summary>
        public short Priority { get; set; }

        /// <summary>
        /// Gets or sets whether the text should be bold
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Gets or sets whether text should be italic
        /// </summary>
        public bool Italic { get; set; }

        /// <summary>
        /// Gets or sets whether the status is automatically determined by the sub nodes 
        /// </summary>
        public bool AutoStatus { get; set; }

        /// <summary>
        /// Gets or sets whether the icon should be shown
        /// </summary>
        public bool ShowIcon { get; set; }

        /// <summary>
        /// Gets or sets the status display type to show for this item
        /// </summary>
        public StatusDisplayType StatusType { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the item was completed
        /// </summary>
        public DateTime CompletedTime { get; set; }

        /// <summary>
        /// Gets or sets when this task is to remind
        /// </summary>
        public DateTime ReminderTime
        {
            // A value at or below MinValue means no reminder is set, so the due date is returned
            // instead.
            get
            {
                // Default the reminder time to the due date if not set
                return (this.reminderTime <= DateTime.MinValue) ? this.DueDate : this.reminderTime;
            }

            set
            {
                // MinValue is kept as the "not set" marker. Other values are cut to the minute
                // plus one second, e.g. 09:30:45 becomes 09:30:01; the Kind of the value is not
                // carried over.
                if (value == DateTime.MinValue)
                {
                    this.reminderTime = DateTime.MinValue;
                }
                else
                {
                    // Reminders only occur on a minute boundary because its to the minute
                    // so set the seconds to 1.
                    this.reminderTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0).AddSeconds(1);
                }
            }
        }

        /// <summary>
        /// Gets or sets the status 0=not completed (shows bar or tick depending on StatusType), 100=completed
        /// </summary>
        public short Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                // Every set recalculates status for this item and all its ancestors.
                // RestoreStdItemData writes the field directly so that loading skips this.
                this.progress = value;
                this.UpdateStatus();
            }
        }

        /// <summary>
        /// The tasks note
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// List of links
        /// </summary>
        public List<LinkItem> Links { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StdItem()
            : base(DefaultIcon, string.Empty)
        {
            this.Category = null;
            this.TaskTime = null;
            this.CreatedTime = DateTime.Now;
            this.DueDate = DateTime.MinValue;
            // The default is the midpoint of 1-20, i.e. 10.
            this.Priority = NumPriority / 2;
            this.ShowIcon = true;
            this.StatusType = StatusDisplayType.CheckBox;

            this.reminderTime = DateTime.MinValue;

            this.Links = new List<LinkItem>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iconIndex">The initial icon index</param>
        /// <param name="name">The initial text</param>
        public StdItem(short iconIndex, string name)
            : this()
        {
            this.IconIndex = iconIndex;
            this.Name = name;
        }

        /// <summary>
        /// Compare the items
        /// </summary>
        /// <param name="other">The item to compare to</param>
        /// <returns>-1 less than, 0 equal to, +1 greater than</returns>
        public int CompareTo(StdItem other)
        {
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Clone the item
        /// </summary>
        /// <returns>The cloned item</returns>
        public StdItem Clone()
        {
            // CreatedTime is not copied, so the clone gets the current time from the constructor.
            var item = new StdItem(IconIndex, Name)
            {
                ChildrenSort = this.ChildrenSort,
                SortAscending = this.SortAscending,
                Expanded = Expanded,
                TaskTime = this.TaskTime,
                TimeType = this.TimeType,
                Colour = this.Colour,
                Progress = this.Progress,
                CompletedTime = this.CompletedTime,
                StatusType = this.StatusType,
                ShowIcon = this.ShowIcon,
                AutoStatus = this.AutoStatus,
                Italic = this.Italic,
                Bold = this.Bold,
                Category = this.Category,
                Priority = this.Priority,
                DueDate = this.DueDate,
                reminderTime = this.reminderTime,
                Note = this.Note,
            };

            // The clone holds the same LinkItem instances, so editing a link affects both items.
            item.Links.Clear();
            item.Links.AddRange(this.Links);

            return item;
        }

        /// <summary>
        /// Clone the item
        /// </summary>
        /// <returns>The cloned item</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Tests if the note is empty
        /// </summary>
        /// <returns>True if the note is empty</returns>
        public bool IsNoteEmpty()
        {
            // Only null counts as empty; an empty string does not.
            return this.Note == null;
        }

        /// <summary>
        /// Updates status
        /// </summary>
        public override void UpdateStatus()
        {
            // Only auto-status folders derive their progress, as the integer mean of their
            // children's. For example, 100, 50, 0 gives 50, and 100, 0, 0 gives 33. The field is
            // written directly so the walk up the tree happens only once.
            if (this.AutoStatus && Children.Count > 0)
            {
                // This is a folder and the AutoStatus is true, so we need to set the progress
                // based on the children's progress.
                int sum = this.Children.Sum(item => ((StdItem)item).Progress);

                this.progress = (short)(sum / this.Children.Count);
            }

            // Pass status change up the tree
            if (this.Parent != null)
            {
                // Carries the change up to the root so every auto-status ancestor is recalculated.
                this.Parent.UpdateStatus();
            }
        }

        /// <summary>
        /// Restore the tree item
        /// </summary>
        /// <param name="Reader">The file reader</param>
        /// <param name="Version">The file being read</param>
        public StdItem(BinaryReader Reader, int Version)
            : base(Reader, Version)
        {
            this.RestoreStdItemData(Reader, Version);
        }

        /// <summary>
        /// Restore the tree item
        /// </summary>
        /// <param name="Reader">The file reader</param>
        /// <param name="Version">The file being read</param>
        /// <returns>A value indicating if the operation was successful</returns>
        public bool Restore(BinaryReader Reader, int Version)
        {
            if (!base.Restore(Reader, Version))
            {
                return false;
            }

            return this.RestoreStdItemData(Reader, Version);
        }

        /// <summary>
        /// Restores the item
        /// </summary>
        /// <param name="Reader">The reader to load from</param>
        /// <param name="Version">The version of the saved file</param>
        /// <returns>Loaded success status</returns>
        private bool RestoreStdItemData(BinaryReader Reader, int Version)
        {
            // Each restore starts with an empty link list; LoadBranch appends the links that
            // follow the item data.
            this.Links = new List<LinkItem>();

            // Read time information
            this.TaskTime = Reader.RestoreString();
            // TimeType exists from format 552; values outside 0 to NumTimeTypes-1 become 0.
            if (Version >= 552)
            {
                this.TimeType = Reader.ReadInt16();

                // Ensure this value is valid
                if (this.TimeType < 0 || this.TimeType >= NumTimeTypes)
                {
                    this.TimeType = 0;
                }
            }

            int flags;

            // Read text colour
            if (Version <= 600)
            {
                // Up to format 600 the file holds an index into StdColours, where both -1 and 0
                // mean the automatic colour. Later formats hold the ARGB value itself.
                short colnum = Reader.ReadInt16();
                if (colnum == -1)
                {
                    colnum = 0;
                }

                if (colnum == 0)
                {
                    this.Colour = Color.FromArgb(StdColours.ColourAuto);
                }
                else
                {
                    this.Colour = Color.FromArgb(StdColours.StdColourValues[colnum]);
                }
            }
            else
            {
                this.Colour = Color.FromArgb(Reader.ReadInt32());
            }

            this.CreatedTime = Reader.ReadSystemTime();
            // Set on the field so loading does not trigger UpdateStatus. Values outside 0-100
            // become 0.
            this.progress = Reader.ReadInt16();
            if (this.progress < 0 || this.progress > 100)
            {
                this.progress = 0;
            }

            short status;
            status = Reader.ReadInt16();
            // Unknown codes fall back to a check box, the constructor default.
            switch (status)
            {
                case 0:
                    this.StatusType = StatusDisplayType.None;
                    break;
                case 1:
                    this.StatusType = StatusDisplayType.CheckBox;
                    break;
                case 2:
                    this.StatusType = StatusDisplayType.ProgressBar;
                    break;
                default:
                    this.StatusType = StatusDisplayType.CheckBox;
                    break;
            }

            flags = Reader.ReadInt32();
            this.ShowIcon = (flags & FlagShowIcon) == FlagShowIcon;
            this.AutoStatus = (flags & FlagAutoStatus) == FlagAutoStatus;
            this.Italic = (flags & FlagItalic) == FlagItalic;
            this.Bold = (flags & FlagBold) == FlagBold;

            this.Category = Reader.RestoreString();
            this.Priority = Reader.ReadInt16();
            // An out-of-range priority resets to the midpoint, 10.
            if (this.Priority < 1 || this.Priority > NumPriority)
            {
                this.Priority = NumPriority / 2;
            }

            this.DueDate = Reader.ReadSystemTime();
            // The reminder time is read from format 551 and the completed time from 610; older
            // files leave both at their defaults.
            if (Version >= 551)
            {
                this.reminderTime = Reader.ReadSystemTime();
            }

            if (Version >= 610)
            {
                this.CompletedTime = Reader.ReadSystemTime();
            }

            return true;
        }

        /// <summary>
        /// Store the data in the file item
        /// </summary>
        /// <param name="Writer">The writer</param>
        /// <param name="Version">The file version being written to</param>
        /// <returns>The operation result</returns>
        public bool Store(BinaryWriter Writer, int Version)
        {
            if (!base.Store(Writer, Version))
            {
                return false;
            }

            Writer.StoreString(this.TaskTime);
            if (Version >= 552)
            {
                Writer.Write(this.TimeType);
            }

            // A colour not in the standard table gives -1 and is written as 0, which loads back as
            // the automatic colour.
            if (Version <= 600)
            {
                short colnum = (short)StdColours.GetColourIndex(this.Colour.ToArgb());
                if (colnum == -1)
                {
                    colnum = 0;
                }

                Writer.Write(colnum);
            }
            else
            {
                // V7 write colours as 32bit argb
                Writer.Write(this.Colour.ToArgb());
            }

            Writer.WriteSystemTime(this.CreatedTime);
            // The field order here must match RestoreStdItemData exactly.
            Writer.Write(this.Progress);
            Writer.Write((short)this.StatusType);

            int flags = 0;
            if (this.ShowIcon)
            {
                flags |= FlagShowIcon;
            }

            if (this.AutoStatus)
            {
                flags |= FlagAutoStatus;
            }

            if (this.Italic)
            {
                flags |= FlagItalic;
            }

            if (this.Bold)
            {
                flags |= FlagBold;
            }

            Writer.Write(flags);

            Writer.StoreString(this.Category);
            Writer.Write(this.Priority);

            // Since we don't have nulls in C#, we need to store a zero time in order to read this back as zero
            if (this.DueDate == DateTime.MinValue)
            {
                Writer.WriteZeroSystemTime();
            }
            else
            {
                Writer.WriteSystemTime(this.DueDate);
            }

            // Since we don't have nulls in C#, we need to store a zero time in order to read this back as zero
            if (Version >= 551)
            {
                // Writes the field, not ReminderTime, so an unset reminder stays unset instead of
                // being saved as the due date.
                if (this.reminderTime == DateTime.MinValue)
                {
                    Writer.WriteZeroSystemTime();
                }
                else
                {
                    Writer.WriteSystemTime(this.reminderTime);
                }
            }

            if (Version >= 610)
            {
                if (this.CompletedTime == DateTime.MinValue)
                {
                    Writer.WriteZeroSystemTime();
                }
                else
                {
                    Writer.WriteSystemTime(this.CompletedTime);
                }
            }

            return true;
        }
    }
}
