#pragma warning disable RCS1036

namespace TreNotes
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using DordeLin.Extensions;
    using Fann.Windows.RichTextControl;
    using System.Collections.Generic;

    /// <summary>
    /// A NotesTree data file
    /// </summary>
    internal class DataFile
    {
        #region Data members

        /// <summary>
        /// CUrrent file version
        /// </summary>
        public const int DataVersion = 610;

        // v4, v5, v6 and v7.0 flag values
        protected const int FlagOtherSortAsc = 128;
        /// <summary>
        /// Only read for formats 500 and 501, where this bit chooses between rich ink and plain
        /// text notes; later formats store the note type as its own Int16.
        /// </summary>
        protected const int FlagRichText = 256;
        protected const int FlagShowPriority = 512;
        protected const int FlagHideCheck = 1;
        protected const int FlagShowDue = 4;
        protected const int FlagShowEdit = 2;
        protected const int FlagShowStat = 8;

        // v7 Program Flags
        protected const int FlagHideNoStat = 16;
        /// <summary>
        /// These bits go into the second flags Int32 (program flags), so they only need to be
        /// distinct from each other. Load tests each one with (flags &amp; F) == F.
        /// </summary>
        protected const int FlagHideChkBox = 32;
        protected const int FlagHidePrg = 64;

        /// <summary>
        /// Window2 placement and visibility flags
        /// </summary>
        private short Win2State;

        /// <summary>
        /// Collection of StdItems and their ids from a Load operation - used to set links
        /// </summary>
        private Dictionary<int, StdItem> linkRefs;

        /// <summary>
        /// List of StdItems which contain links to fix after loading 
        /// </summary>
        private List<StdItem> linksToFix;

        /// <summary>
        /// Collection of StdItems and their ids from a Load operation - used to set links
        /// </summary>
        private Dictionary<int, int> saveLinkRefs;

        // Basic categories which are used for auto complete
        private List<string> SingleCategories;

        /// <summary>
        /// Next Id
        /// </summary>
        private int NextID;

        /// <summary>
        /// File Version
        /// </summary>
        private int FileVersion;

        /// <summary>
        /// Rich text control to use for for converting a heading note
        /// </summary>
        private RichTextCtrl ConvertCtrl;

        #endregion

        #region Delegates

        /// <summary>
        /// Used to check a password
        /// </summary>
        /// <param name="sender">The object which has submitted the event</param>
        /// <param name="e">The event containing data</param>
        public delegate void CheckPasswordEventHandler(object sender, CheckPasswordEventArgs e);

        /// <summary>
        /// Used when the file selected has been changed externally
        /// </summary>
        /// <param name="sender">The object which has submitted the event</param>
        /// <param name="e">The event containing data</param>
        public delegate void ExternalChangeEventHandler(object sender, ExternalChangeEventArgs e);

        #endregion

        #region Enumerations

        /// <summary>
        /// The result of loading a file
        /// </summary>
        public enum LoadResult
        {
            /// <summary>
            /// Successful
            /// </summary>
            Success,

            /// <summary>
            /// Failed to open the file
            /// </summary>
            Failed,

            /// <summary>
            /// Can't load the file, so wrong version
            /// </summary>
            VersionNotSupported,

            /// <summary>
            /// Notes are converted from an older version format to the current format
            /// </summary>
            NoteConversionRequired,

            /// <summary>
            /// The file was not found - this can happen if you are trying to open a file
            /// that was in the Most Recently Used files list, and the file is no longer there.
            /// </summary>
            FileNotFound,

            /// <summary>
            /// The password entered was incorrect.
            /// </summary>
            AuthenticationFailed,

            /// <summary>
            /// The file is a version 5 file and indicates that no control over private nodes is maintained.
            /// Files version 6 or higher don't allow access to private nodes.
            /// </summary>
            Version5NotSupported,
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">The name of the file for this instance</param>
        public DataFile(string filename)
        {
            // Both constructors set the same defaults; a default changed in one must be changed in
            // the other.
            this.SingleCategories = new List<string>();

            this.Filename = filename;

            // Window2 state is only written to files of format 600 or later.
            this.Win2State = 2;

            this.OtherSort = SortType.Name;
            this.OtherSortAscending = true;
            this.ShowDueDate = false;
            this.ShowNote = true;
            this.ShowStatistics = false;
            this.View = ViewType.DefaultView;
            this.HideCompleted = false;
            this.HideNoStatus = false;
            this.HideCheckBox = false;
            this.HideProgressBar = false;
            this.ReadOnlyNotes = false;
            this.LastWriteTime = DateTime.MinValue;
            this.ChangedDlgDisplayed = false;

            this.Modified = false;

            // This will save the file in the latest format by default
            this.FileVersion = DataVersion;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">The name of the file for this instance</param>
        /// <param name="type">The note type for the instance</param>
        public DataFile(string filename, NoteTypes type)
        {
            this.SingleCategories = new List<string>();

            this.Filename = filename;

            this.Win2State = 2;

            this.OtherSort = SortType.Name;
            this.OtherSortAscending = true;
            this.ShowDueDate = false;
            this.ShowNote = true;
            this.ShowStatistics = false;
            this.View = ViewType.DefaultView;
            this.HideCompleted = false;
            this.HideNoStatus = false;
            this.HideCheckBox = false;
            this.HideProgressBar = false;
            this.ReadOnlyNotes = false;
            this.LastWriteTime = DateTime.MinValue;
            this.ChangedDlgDisplayed = false;

            this.Modified = false;

            // This will save the file in the latest format by default
            this.FileVersion = DataVersion;

            // Only this constructor sets NoteType and creates Root, so the new file has a tree to
            // save. The other constructor relies on Load to supply both.
            this.NoteType = type;

            this.Root = new BasicItem(0, TreNotesFileConv.Properties.Resources.NoteTree);
        }

        #region Properties

        /// <summary>
        /// Gets and sets the filename
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Gets and sets the root of the tree
        /// </summary>
        public BasicItem Root { get; set; }

        /// <summary>
        /// Gets or sets whether this data file is read only
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets the time and date when the file was last written to
        /// </summary>
        public DateTime LastWriteTime { get; private set; }

        /// <summary>
        /// Gets or sets the type of sort for all items which cannot have their own sort
        /// </summary>
        public SortType OtherSort { get; set; }

        /// <summary>
        /// Gets or Sets whether the other sort is ascending
        /// </summary>
        public bool OtherSortAscending { get; set; }

        /// <summary>
        /// Gets or sets whether the due date should be shown
        /// </summary>
        public bool ShowDueDate { get; set; }

        /// <summary>
        /// Gets or sets whether completed tasks should be hidden
        /// </summary>
        public bool HideCompleted { get; set; }

        /// <summary>
        /// Gets or sets whether Note should be shown
        /// </summary>
        public bool ShowNote { get; set; }

        /// <summary>
        /// Gets or sets whether the status should be shown
        /// </summary>
        public bool ShowStatistics { get; set; }

        /// <summary>
        /// Gets or sets whether the Priority should be shown
        /// </summary>
        public bool ShowPriority { get; set; }

        /// <summary>
        /// Gets or sets whether nodes with no status should be hidden
        /// </summary>
        public bool HideNoStatus { get; set; }

        /// <summary>
        /// Gets or sets whether the check box should be hidden
        /// </summary>
        public bool HideCheckBox { get; set; }

        /// <summary>
        /// Gets or sets whether the progress bar should be hidden
        /// </summary>
        public bool HideProgressBar { get; set; }

        /// <summary>
        /// Gets or sets whether notes can be edited
        /// </summary>
        public bool ReadOnlyNotes { get; set; }

        /// <summary>
        /// Gets and sets the type of notes
        /// </summary>
        public NoteTypes NoteType { get; set; }

        /// <summary>
        /// Gets or sets the view mode that the tree should be showing 
        /// </summary>
        public ViewType View { get; set; }

        /// <summary>
        /// Gets or sets the currently selected item
        /// </summary>
        public BasicItem Selection { get; set; }

        /// <summary>
        /// Gets or sets whether the file is modified
        /// </summary>
        public bool Modified { get; set; }

        /// <summary>
        /// Gets or sets whether the change detected dlg is visible - use this to prevent nested dlgs
        /// </summary>
        public bool ChangedDlgDisplayed { get; private set; }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public byte[] Password { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a password is required in order to open a file
        /// </summary>
        public event CheckPasswordEventHandler CheckPassword;

        /// <summary>
        /// Occurs when a file has changed outide this instance
        /// </summary>
        public event ExternalChangeEventHandler ExternalChanged;

        #endregion

        /// <summary>
        /// Gets the string representation
        /// </summary>
        /// <returns>The string to show in the drop down for this encoding</returns>
        public string GetVersion()
        {
            // Several format numbers share one label, e.g. 553 and 554 both give "7.21". Keep this
            // in step with the formats Load accepts.
            switch (FileVersion)
            {
                case DataVersion:
                    return "8.1";
                case 555:
                case 600:
                    return "8.0";
                case 553:
                case 554:
                    return "7.21";
                case 552:
                    return "7.1-7.2";
                case 550:
                case 551:
                    return "7.0";
                case 501:
                    return "6.1";
                case 500:
                    return "6.0";
                default:
                    // Any number above DataVersion (610) comes from a newer release. Numbers below
                    // 500, or gaps such as 502, give "Unknown".
                    if (this.FileVersion > DataVersion)
                    {
                        return "Newer than 8.1";
                    }

                    return "Unknown";
            }
        }

        /// <summary>
        /// Loads the file. This is called instead of OpenStream when opening from a file
        /// </summary>
        /// <returns>A value indicating if the operation was successful</returns>
        public LoadResult Load()
        {
            var result = LoadResult.Success;

            try
            {
                // These lookups only exist while a file is being read; finally clears them and
                // drops them again.
                this.linkRefs = new Dictionary<int, StdItem>();
                this.linksToFix = new List<StdItem>();

                // See if we are allowed to save back to this file - we may only have the right to read it, perhaps it is on a server.
                ReadOnly = (File.GetAttributes(Filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                // Save compares against this time to detect that something else wrote the file
                // after it was loaded.
                LastWriteTime = File.GetLastWriteTime(this.Filename);

                this.ConvertCtrl = new RichTextCtrl();

                // FileShare.None keeps other processes from opening the file while it is read.
                using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // The encoding must match the writer in Save, since PeekChar and the string
                    // helpers decode characters with it.
                    using (BinaryReader Reader = new BinaryReader(fs, new UnicodeEncoding()))
                    {
                        // The first Int32 of every file is the format number; the rest of the
                        // layout depends on it.
                        this.FileVersion = Reader.ReadInt32();

                        switch (this.FileVersion)
                        {
                            // Files version 5 or lower are not suppored
                            case 500:
                            case 501:
                            case 550:
                            case 551:
                            case 552:
                            case 553:
                            case 554:
                            case 555:
                            case 600:
                            // A format number must be listed here, and in GetVersion, before files
                            // written with it can be opened.
                            case DataFile.DataVersion:
                                result = this.Load(Reader, this.FileVersion);
                                break;

                            default:
                                // File version is either too old or too new
                                if (this.FileVersion < 500)
                                {
                                    result = LoadResult.Version5NotSupported;
                                }
                                else
                                {
                                    result = LoadResult.VersionNotSupported;
                                }

                                break;
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // File was not found
                return LoadResult.FileNotFound;
            }
            finally
            {
                // Runs on every exit, including the FileNotFound return and exceptions that
                // propagate, so the temporary lookups are always released.
                if (this.Root != null)
                {
                    this.Root.IconIndex = 1;
                }

                linkRefs.Clear();
                linkRefs = null;

                linksToFix.Clear();
                linksToFix = null;

                // May be null if GetAttributes or GetLastWriteTime threw before the control was
                // created.
                this.ConvertCtrl?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Loads any NotesTree format
        /// </summary>
        /// <param name="Reader">The reader to load from</param>
        /// <param name="Version">The version to read</param>
        /// <returns>A value indicating if the operation was successful</returns>
        private LoadResult Load(BinaryReader Reader, int Version)
        {
            // Header order after the format number: password, flags Int32, note type Int16 (after
            // 501), window2 state Int16 (600+), view Int16, sort Int16, program flags Int32,
            // selection id Int32, root item, then the tree. Save must write the same order.
            int BmpFlags;
            short ViewMode;
            int SelectionID;

            // First value is the password (if there is one)
            if (Version <= 501)
            {
                // Formats 500 and 501 store the password as text. It is hashed here so Password
                // always holds a hash in memory; an empty string gives null, meaning no password.
                var pwd = Reader.RestoreString();
                Password = DataFile.GetPasswordHash(pwd);
            }
            else
            {
                // Later formats store the hash bytes after an Int16 length. Length 0 means no
                // password and leaves Password as it was.
                short PasswordLen = Reader.ReadInt16();
                if (PasswordLen > 0)
                {
                    Password = Reader.ReadBytes(PasswordLen);
                }
            }

            // Check the password (dialog will appear if there is one)
            if (Password != null)
            {
                var p = new CheckPasswordEventArgs(false, Password);
                // A file with a password needs a CheckPassword subscriber; invoking the event with
                // none attached throws NullReferenceException.
                CheckPassword(this, p);
                if (!p.CheckPassed)
                {
                    return LoadResult.AuthenticationFailed;
                }
            }

            // Read Flags
            BmpFlags = Reader.ReadInt32();
            // Each bit is tested on its own, so bits this class does not know about are ignored.
            OtherSortAscending = (BmpFlags & DataFile.FlagOtherSortAsc) == DataFile.FlagOtherSortAsc;
            ShowDueDate = (BmpFlags & DataFile.FlagShowDue) == DataFile.FlagShowDue;
            HideCompleted = (BmpFlags & DataFile.FlagHideCheck) == DataFile.FlagHideCheck;
            ShowNote = (BmpFlags & DataFile.FlagShowEdit) == DataFile.FlagShowEdit;
            ShowStatistics = (BmpFlags & DataFile.FlagShowStat) == DataFile.FlagShowStat;
            // The priority bit is only read from format 555; for older files ShowPriority keeps
            // its previous value.
            if (Version >= 555)
            {
                ShowPriority = (BmpFlags & DataFile.FlagShowPriority) == DataFile.FlagShowPriority;
            }

            // Read Note Style
            if (Version <= 501)
            {
                if ((BmpFlags & DataFile.FlagRichText) == DataFile.FlagRichText)
                {
                    NoteType = NoteTypes.RichInk;
                }
                else
                {
                    NoteType = NoteTypes.PlainText;
                }
            }
            else
            {
                // Only codes 0 to 2 are accepted; any other code fails the whole load.
                switch (Reader.ReadInt16())
                {
                    case 0:
                        NoteType = NoteTypes.PlainText;
                        break;
                    case 1:
                        NoteType = NoteTypes.RichInk;
                        break;
                    case 2:
                        NoteType = NoteTypes.RichTextFormat;
                        break;
                    default:
                        return LoadResult.Failed;
                }
            }

            if (this.NoteType == NoteTypes.RichInk)
            {
                // In this format task details can only be edited in the ink format editor which is not available
                // so the only thing we can do is error out here.
                return LoadResult.NoteConversionRequired;
            }

            // Window2 State
            if (Version >= 600)
            {
                Win2State = Reader.ReadInt16();
            }

            // View State
            int flags;
            // An unknown view code falls back to the default view instead of failing the load.
            ViewMode = Reader.ReadInt16();
            switch (ViewMode)
            {
                case 0:
                    this.View = ViewType.DefaultView;
                    break;
                case 1:
                    this.View = ViewType.CategoryView;
                    break;
                case 2:
                    this.View = ViewType.DueDateView;
                    break;
                case 3:
                    this.View = ViewType.PriorityView;
                    break;
                case 4:
                    this.View = ViewType.ProgressView;
                    break;
                default:
                    this.View = ViewType.DefaultView;
                    break;
            }

            // Read Sort Order
            this.OtherSort = (SortType)Reader.ReadInt16();

            // Program flags - flags which save some program state, but don't save data
            flags = Reader.ReadInt32();
            this.HideNoStatus = (flags & DataFile.FlagHideNoStat) == DataFile.FlagHideNoStat;
            this.HideCheckBox = (flags & DataFile.FlagHideChkBox) == DataFile.FlagHideChkBox;
            this.HideProgressBar = (flags & DataFile.FlagHidePrg) == DataFile.FlagHidePrg;

            // Final state values
            SelectionID = Reader.ReadInt32();

            // Create the main BasicItem and Load the tree entries
            this.Root = new BasicItem(Reader, Version);
            // SaveBranch writes top-level items with level 1, so reading also starts at level 1
            // under Root.
            if (!(this.LoadBranch(Reader, this.Root, 1, Version)))
            {
                return LoadResult.Failed;
            }

            // Must run after the whole tree is read, because a link may refer to an item stored
            // later in the file.
            this.RestoreLinks();

            // Restore selection
            if (SelectionID > 0)
            {
                // Id 0 means the root. A non-zero id missing from linkRefs makes the indexer throw
                // KeyNotFoundException.
                this.Selection = this.linkRefs[SelectionID];
            }
            else
            {
                this.Selection = this.Root;
            }

            return LoadResult.Success;
        }

        /// <summary>
        /// Loads a branch from a file.
        /// </summary>
        /// <param name="Reader">The reader to load from</param>
        /// <param name="Parent">The parent of this branch</param>
        /// <param name="level">The topmost level of the nodes</param>
        /// <param name="Version">The file version being read</param>
        /// <returns>A value indicating if the operation was successful</returns>
        protected bool LoadBranch(BinaryReader Reader, BasicItem Parent, int level, int Version)
        {
            // Rebuilds the tree from a flat run of records, each tagged with its depth. A record
            // can be a sibling (same level), a child of the previous record (one deeper), or any
            // number of levels shallower; two or more levels deeper fails. Example: levels 1,2,2,1
            // give A with children B and C, then D beside A.
            StdItem Current = null;
            BasicItem Last = Parent;
            int LinkCount = 0;

            byte[] NoteBytes;

            int NoteLength;
            int lvl;
            int id;
            bool item_to_item;

            try
            {
                // PeekChar returns -1 at the end of the stream. A record cut short raises
                // EndOfStreamException, which is swallowed below, so the items read so far are
                // kept and true is returned.
                while (Reader.PeekChar() != -1)
                {
                    // Before the first record Last is Parent; after that it is the previous item,
                    // which becomes the parent if the next record is one level deeper.
                    Last = (Current == null) ? Parent : Current;

                    // Read the node Level
                    lvl = Reader.ReadInt32();

                    // Read the Node Id
                    id = Reader.ReadInt32();

                    // Read Node data
                    Current = new StdItem(Reader, Version);

                    // Read Node Note
                    NoteLength = Reader.ReadInt32();
                    // Save writes 0 both for a null note and for an empty one, so both read back
                    // as null.
                    if (NoteLength > 0)
                    {
                        string NoteText = null;

                        NoteBytes = Reader.ReadBytes(NoteLength);

                        // Rich text notes are stored as ASCII bytes, plain text as UTF-16. Any
                        // other note type leaves the note null.
                        switch (NoteType)
                        {
                            case NoteTypes.PlainText:
                                NoteText = Encoding.Unicode.GetString(NoteBytes);
                                break;
                            case NoteTypes.RichTextFormat:
                                NoteText = Encoding.ASCII.GetString(NoteBytes);
                                break;
                        }

                        Current.Note = NoteText;
                    }

                    Current.FileID = id;
                    if (level == lvl)
                    {
                        Parent.Add(Current);
                    }
                    else if (level + 1 == lvl)
                    {
                        Parent = Last;
                        Parent.Add(Current);
                        level++;
                    }
                    else if (level > lvl)
                    {
                        // Goes up one parent per level, e.g. going from level 3 back to level 1
                        // climbs twice.
                        for (; level > lvl; level--)
                        {
                            Parent = Parent.Parent;
                        }

                        Parent.Add(Current);
                    }
                    else
                    {
                        // More than one level deeper than the current branch means the records are
                        // out of order.
                        return false;
                    }

                    // Gathers distinct categories for auto complete. Save writes unique ids
                    // starting at 1; a repeated id in the file makes linkRefs.Add throw
                    // ArgumentException, which is not caught here.
                    this.AddCategory(Current.Category);

                    // Id can be zero - id is only used for links
                    {
                        // Record the Id which is used by Links, so that when the link is loaded this Item can be found to attach to it
                        this.linkRefs.Add(id, Current);
                    }

                    // Now read any links
                    LinkCount = Reader.ReadInt32();
                    if (LinkCount > 0)
                    {
                        item_to_item = false;
                        for (int i = 0; i < LinkCount; i++)
                        {
                            var link = new LinkItem();
                            link.Restore(Reader, Version);
                            Current.Links.Add(link);

                            // Link text starting with "!" holds the target's file id. Only items
                            // that have such links are queued for RestoreLinks.
                            if (String.Compare(link.Link, 0, "!", 0, 1, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                item_to_item = true;
                            }
                        }

                        if (item_to_item)
                        {
                            linksToFix.Add(Current);
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
            }

            return true;
        }

        /// <summary>
        /// Switches the ids in item to item links back to actual links
        /// </summary>
        protected void RestoreLinks()
        {
            // Replaces "!id" link text with the loaded item, e.g. "!17" is looked up as id 17.
            foreach (var sitem in this.linksToFix)
            {
                // Iterates a copy because links that cannot be resolved are removed from the
                // original list inside the loop.
                foreach (var link in sitem.Links.ToList())
                {
                    if ((link.Type == LinkType.Item) && (String.Compare(link.Link, 0, "!", 0, 1, true, System.Globalization.CultureInfo.InvariantCulture) == 0))
                    {
                        StdItem item;
                        // Convert.ToInt32 throws FormatException if the text after "!" is not a
                        // number.
                        this.linkRefs.TryGetValue(Convert.ToInt32(link.Link.Substring(1)), out item);
                        if (item != null)
                        {
                            // Setting ItemLink also clears the link text and sets the type to
                            // Item.
                            link.ItemLink = item;
                        }
                        else
                        {
                            // The item is probably not in the file anymore, so drop the link
                            sitem.Links.Remove(link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the current file
        /// </summary>
        /// <param name="Version">The version to save</param>
        /// <returns>A value indicating if the operation was successful</returns>
        public bool Save(int Version)
        {
            // Maps each item's hash code to the id it is written with, so the selection, links and
            // item records all use the same id.
            saveLinkRefs = new Dictionary<int, int>();

            // Ink format versions cannot be saved
            if (Version <= 501)
            {
                // Returns before the external change check and before any file is touched.
                return false;
            }

            // Check if the file was changed since loaded
            if (this.LastWriteTime > DateTime.MinValue)
            {
                // MinValue means this instance has not loaded or saved the file yet, so there is
                // no time to compare.
                DateTime LastWrite;
                bool Changed = false;

                // If the timestamp cannot be read, the file is treated as unchanged.
                try
                {
                    LastWrite = File.GetLastWriteTime(this.Filename);
                    if (DateTime.Compare(this.LastWriteTime, LastWrite) != 0)
                    {
                        Changed = true;
                    }
                }
                catch (IOException)
                {
                }

                if (Changed)
                {
                    // Prepare to ask the user what to do
                    this.ChangedDlgDisplayed = true;
                    // Cancel is the result if the handler leaves Action unset. ExternalChanged
                    // must have a subscriber here.
                    var evnt = new ExternalChangeEventArgs(FileChangeActions.Cancel, string.Empty);
                    this.ExternalChanged(this, evnt);
                    this.ChangedDlgDisplayed = false;

                    // Act on the users decision
                    switch (evnt.Action)
                    {
                        // SaveAs keeps the new name for this file from then on. Any action not
                        // listed falls through and overwrites the file.
                        case FileChangeActions.SaveAs:
                            this.Filename = evnt.NewFilename;
                            break;
                        case FileChangeActions.Cancel:
                            // Cancel and Reload report success without writing, so Modified stays
                            // set.
                            return true;
                        case FileChangeActions.Reload:
                            // The parent window should take care of this...
                            return true;
                    }
                }
            }

            ConvertCtrl = new RichTextCtrl();

            this.linkRefs = new Dictionary<int, StdItem>();
            int ItemId = 0;
            // GetTempFileName creates an empty file. The finally block deletes it whether or not
            // the copy succeeds.
            string TempFilename = Path.GetTempFileName();

            // All Ids must be unique
            NextID = 1;

            try
            {
                // FileMode.Create overwrites the empty temp file.
                using (FileStream fs = new FileStream(TempFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter Writer = new BinaryWriter(fs, new UnicodeEncoding()))
                    {
                        int Flags;

                        // The format number goes first because Load reads it before anything else.
                        Writer.Write(Version);

                        // Write the length of the password and the password (if we dont have one we write length=0)
                        short pwdLen = 0;
                        if (Password != null)
                        {
                            // The length is an Int16 to match Load's ReadInt16; a length of 0
                            // marks no password.
                            pwdLen = (short)Password.Length;
                            Writer.Write(pwdLen);
                            Writer.Write(Password);
                        }
                        else
                        {
                            Writer.Write(pwdLen);
                        }

                        // Same bits Load reads back. The rich text bit is not set here, since
                        // formats 550 and later store the note type as its own field.
                        Flags = 0;
                        if (this.OtherSortAscending)
                        {
                            Flags |= DataFile.FlagOtherSortAsc;
                        }

                        if (this.ShowDueDate)
                        {
                            Flags |= DataFile.FlagShowDue;
                        }

                        if (this.ShowNote)
                        {
                            Flags |= DataFile.FlagShowEdit;
                        }

                        if (this.HideCompleted)
                        {
                            Flags |= DataFile.FlagHideCheck;
                        }

                        if (this.ShowStatistics)
                        {
                            Flags |= DataFile.FlagShowStat;
                        }

                        if (this.ShowPriority)
                        {
                            Flags |= DataFile.FlagShowPriority;
                        }

                        Writer.Write(Flags);

                        if (Version >= 550)
                        {
                            Writer.Write((short)this.NoteType);
                        }

                        // Must match Load, which reads window2 state only from format 600.
                        if (Version >= 600)
                        {
                            Writer.Write(Win2State);
                        }

                        // Enums are written as Int16 codes. Load maps view codes 0 to 4 and casts
                        // the sort code back.
                        Writer.Write((short)this.View);
                        Writer.Write((short)this.OtherSort);

                        // Second flags word holds program state only; Load reads it right after
                        // the sort code.
                        Flags = 0;
                        if (this.HideNoStatus)
                        {
                            Flags |= DataFile.FlagHideNoStat;
                        }

                        if (this.HideCheckBox)
                        {
                            Flags |= DataFile.FlagHideChkBox;
                        }

                        if (this.HideProgressBar)
                        {
                            Flags |= DataFile.FlagHidePrg;
                        }

                        Writer.Write(Flags);

                        // Saving the selection - when this data file is loaded this is restored as the selected item

                        // Assign an ID for the selection if required
                        if (Selection != null && Selection != Root)
                        {
                            // A selection other than the root takes id 1, and SaveBranch reuses
                            // that id when it reaches the item. An id of 0 stands for the root.
                            ItemId = NextID++;
                            saveLinkRefs.Add(this.Selection.GetHashCode(), ItemId);
                        }

                        // Write the ID for the selected item, or 0 if the selection is the root (need to store something just so we can move on)
                        Writer.Write(ItemId);

                        // Main tree is recursive. We store the root item, then any other data is stored using recursive save via BasicItem
                        Root.Store(Writer, Version);
                        // Level 1 matches the level Load passes to LoadBranch for top-level items.
                        SaveBranch(Writer, Root, 1, Version);
                    }
                }

                // Writing to the file is done on a temp file and the temp file is copied into the main file if successful.
                // this is to be safe if the process somehow stops in the middle of saving the file - file does not get lost.
                File.Copy(TempFilename, this.Filename, true);
                // Cleared and re-stamped only after the copy succeeds, so the next Save does not
                // treat its own write as an external change.
                this.Modified = false;
                this.LastWriteTime = File.GetLastWriteTime(this.Filename);
            }
            catch (IOException e1)
            {
                System.Windows.Forms.MessageBox.Show(e1.Message, TreNotesFileConv.Properties.Resources.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            catch (UnauthorizedAccessException e2)
            {
                System.Windows.Forms.MessageBox.Show(e2.Message, TreNotesFileConv.Properties.Resources.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            catch (SystemException e3)
            {
                // Catch all other exceptions
                System.Windows.Forms.MessageBox.Show(e3.Message, TreNotesFileConv.Properties.Resources.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                ConvertCtrl?.Dispose();

                // Runs whether the save worked or not, so the temp file is removed either way.
                File.Delete(TempFilename);
            }

            return true;
        }

        /// <summary>
        /// Saves all the tasks in a branch
        /// </summary>
        /// <param name="Writer">The writer to use</param>
        /// <param name="Parent">The parent of the branch to save</param>
        /// <param name="Level">The level of the parent node</param>
        /// <param name="Version">The version of the file to write</param>
        /// <returns>A value indicating if the operation was successful</returns>
        protected bool SaveBranch(BinaryWriter Writer, BasicItem Parent, int Level, int Version)
        {
            // Each child is written as level, id, item data, note length and bytes, link count and
            // links, followed by its children. LoadBranch rebuilds the tree from this depth-first
            // order.
            int ItemId = 0;

            // The cast needs every child to be a StdItem; Load only creates StdItem children.
            foreach (StdItem Item in Parent.GetChildren())
            {
                // Children are all stored recursively, order is important

                // ItemId - allocate a unique ItemId so we can track tasks that have links.

                // Check if these item has previously allocated an Id
                if (saveLinkRefs.ContainsKey(Item.GetHashCode()))
                {
                    // The id may already exist if the item is the selection or the target of a
                    // link written earlier.
                    ItemId = this.saveLinkRefs[Item.GetHashCode()];
                }
                else
                {
                    ItemId = this.NextID++;
                    saveLinkRefs.Add(Item.GetHashCode(), ItemId);
                }

                // Write node level
                Writer.Write(Level);

                // Write Abitrary ID - is used for linking items
                Writer.Write(ItemId);

                // Write the tree node
                Item.Store(Writer, Version);

                // Write tree node note
                if (Item.Note == null)
                {
                    Writer.Write(0);
                }
                else
                {
                    // Must use the same encodings as LoadBranch. The byte count is written, not
                    // the character count, e.g. "abc" in UTF-16 writes 6.
                    var data = (this.NoteType == NoteTypes.RichTextFormat ? Encoding.ASCII : Encoding.Unicode).GetBytes(Item.Note);
                    Writer.Write(data.Length);
                    Writer.Write(data);
                }

                // Prepare lists of links - save the tasks first, then any links that point to items which are not already marked.
                var taskLinks = new List<LinkItem>();
                foreach (var link in Item.Links)
                {
                    // The clone is what gets its text rewritten to "!id", so the in-memory link
                    // keeps its item reference.
                    var temp = link.Clone();

                    if (temp.ItemLink != null)
                    {
                        // Links to deleted items are left out, and the count written below covers
                        // only the links that are kept.
                        if (!temp.ItemLink.Deleted)
                        {
                            // Allocate a new ItemLink
                            if (saveLinkRefs.ContainsKey(temp.ItemLink.GetHashCode()))
                            {
                                // A target not yet written gets its id now, and its own record
                                // reuses that id when SaveBranch reaches it.
                                ItemId = this.saveLinkRefs[temp.ItemLink.GetHashCode()];
                            }
                            else
                            {
                                ItemId = this.NextID++;
                                saveLinkRefs.Add(temp.ItemLink.GetHashCode(), ItemId);
                            }

                            // Clone the link, and edit it so that the link is correct
                            temp.Link = string.Format("!{0}", ItemId);
                            taskLinks.Add(temp);
                        }
                    }
                    else
                    {
                        // Links with no item target are written unchanged.
                        taskLinks.Add(temp);
                    }
                }

                // Save the links count
                Writer.Write(taskLinks.Count);

                // Now save the item links
                foreach (var link in taskLinks)
                {
                    link.Store(Writer, Version);
                }

                if (Item.GetChildren().Count() > 0)
                {
                    // If there are items within this node, then save them
                    if (!SaveBranch(Writer, Item, Level + 1, Version))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a category
        /// </summary>
        /// <param name="value">The value</param>
        public void AddCategory(string value)
        {
            // Null is skipped. Duplicates are found with an exact, case-sensitive comparison.
            if (value == null)
            {
                return;
            }

            if (this.SingleCategories.IndexOf(value) == -1)
            {
                this.SingleCategories.Add(value);
            }
        }

        /// <summary>
        /// Gets the MD5 Hash of the supplied string.
        /// </summary>
        /// <param name="pwd">The string to hash</param>
        /// <returns>The MD5 Hash</returns>
        public static byte[] GetPasswordHash(string pwd)
        {
            // Null or empty gives null, which Save writes as length 0 and Load reads back as no
            // password.
            if (pwd == null || pwd.Length == 0)
            {
                return null;
            }

            MD5CryptoServiceProvider MD5Prov = new MD5CryptoServiceProvider();
            try
            {
                UnicodeEncoding Enc = new UnicodeEncoding();
                // Hashes the UTF-16 bytes, e.g. "ab" hashes four bytes, giving a 16-byte result.
                return MD5Prov.ComputeHash(Enc.GetBytes(pwd));
            }
            finally
            {
                MD5Prov.Clear();
            }
        }

        /// <summary>
        /// Converts the notes
        /// </summary>
        /// <param name="MainWindow">Parent window for dialogs</param>
        /// <param name="DestNoteType">Destination Notes</param>
        /// <returns>Conversion result</returns>
        public ConvertNoteStatus ConvertNotes(IntPtr MainWindow, NoteTypes DestNoteType)
        {
            // Nothing is converted when the type is already the same.
            if (this.NoteType == DestNoteType)
            {
                return ConvertNoteStatus.SameType;
            }

            // One control is reused for every note in the tree and disposed at the end.
            using (var Ctrl = new RichTextCtrl())
            {
                this.BranchConvertNotes(Ctrl, this.NoteType, DestNoteType, this.Root);
            }

            // Set only after every note is converted, so later saves encode notes for the new
            // type.
            this.NoteType = DestNoteType;
            return ConvertNoteStatus.Success;
        }

        /// <summary>
        /// Converts a branche's note type
        /// </summary>
        /// <param name="Ctrl">The note ctrl to use</param>
        /// <param name="SrcType">Source note type</param>
        /// <param name="DestType">Destination note type</param>
        /// <param name="Parent">Parent item</param>
        protected void BranchConvertNotes(RichTextCtrl Ctrl, NoteTypes SrcType, NoteTypes DestType, BasicItem Parent)
        {
            foreach (StdItem Item in Parent.GetChildren())
            {
                // Clear control
                Ctrl.Clear();

                // Apply default font
                Ctrl.SetDefaultFont(new System.Drawing.Font("Tahoma", 10.0F, System.Drawing.FontStyle.Regular));

                // Load data
                switch (SrcType)
                {
                    // For a source type not listed, the control stays cleared and the note becomes
                    // the empty control contents.
                    case NoteTypes.RichTextFormat:
                        Ctrl.Rtf = Item.Note;
                        break;
                    case NoteTypes.PlainText:
                    case NoteTypes.TextileFormat:
                        Ctrl.Text = Item.Note;
                        break;
                }

                // Save data
                if (DestType == NoteTypes.RichTextFormat)
                {
                    // Any destination other than rich text gets the plain text, so formatting is
                    // dropped.
                    Item.Note = Ctrl.Rtf;
                }
                else
                {
                    Item.Note = Ctrl.Text;
                }

                // Do child items if there are any
                if (Item.GetChildren().Count() > 0)
                {
                    this.BranchConvertNotes(Ctrl, SrcType, DestType, Item);
                }
            }
        }
    }
}
