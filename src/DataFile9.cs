using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using DordeLin.Utilities;

namespace TreNotes
{
    /// <summary>
    /// Represents a TreNotes database file. Also provides methods for
    /// management of the database.
    /// </summary>
    class DataFile9 : IDisposable
    {
        #region fields and properties

        /// <summary>
        /// The filename of the DataBase file.
        /// </summary>
        public const string DbFileName = "TreNotes.tdb";

        /// <summary>
        /// Search text is stored with this type.
        /// </summary>
        public const int SearchText = 0;

        /// <summary>
        /// Indicates whether the overall object has been disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The full path of the conceptual .tndx file loaded by this object.
        /// </summary>
        private string FilePath;

        /// <summary>
        /// The data access component.
        /// </summary>
        private DataAccess db = null;

        /// <summary>
        /// Stores the value of the last saved or loaded file's Last Write Time
        /// from the file system.
        /// </summary>
        private DateTime? LastWriteTime;

        /// <summary>
        /// Indicates whether the program should ignore changes to the
        /// database or raise events related to it. This is used when
        /// the database is loaded initially.
        /// </summary>
        /// <value><c>true</c> if changes should be ignored; otherwise, <c>false</c>.</value>
        public bool IgnoreChanges { get; set; }

        /// <summary>
        /// The path of the working copy of the file when it is opened
        /// as a conceptual file.
        /// </summary>
        private string WorkingPath;

        /// <summary>
        /// The path of the working database file.
        /// </summary>
        private string DbPath;

        /// <summary>
        /// Indicates whether the data file has been modified since the
        /// last save.
        /// </summary>
        private bool IsModified;

        /// <summary>
        /// Occurs whenever the <see cref="Modified"/> property has been changed.
        /// </summary>
        public event EventHandler ModifiedChanged;

        /// <summary>
        /// Occurs when a .tndx file is about to load and decrypt the 
        /// password-encrypted database. A handler should prompt the user to
        /// enter the password for the specified file.
        /// </summary>
        public event CheckPasswordEventHandler CheckPassword;

        /// <summary>
        /// Occurs when <see cref="ExtractDatabase"/> has failed.
        /// </summary>
        public event CheckZipPasswordEventHandler CheckZipPassword;

        /// <summary>
        /// Occurs when the integrity of the file upon saving is compromised because
        /// of some external entity, or when this process fails.
        /// </summary>
        public event ExternalChangeEventHandler ExternalChanged;

        /// <summary>
        /// Determines whether the ExternalChanged dialog window is shown to ensure
        /// a single instance.
        /// </summary>
        public bool IsExternalChangedDialogShown { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether the file has been modified.
        /// <para />
        /// If <see cref="IgnoreChanges"/> is set to <c>true</c> when set, this
        /// property can never be set, and the event does not occur.
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        public bool Modified
        {
            get
            {
                return this.IsModified;
            }
            set
            {
                // While IgnoreChanges is set, the write is dropped entirely, so neither true nor
                // false sticks.
                if (this.IgnoreChanges)
                    return;
                this.IsModified = value;
                // The event fires on every set, even when the value is unchanged.
                if (this.ModifiedChanged != null)
                    this.ModifiedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the root item.
        /// </summary>
        /// <value>The root item.</value>
        public RootItem Root { get; private set; }

        /// <summary>
        /// Gets the map to all items, indexed by <see cref="StdItem2.ItemID"/>
        /// for fast lookup.
        /// </summary>
        /// <value>The Tre notes item id map.</value>
        public Dictionary<long, StdItem2> ItemIDMap { get; private set; }

        /// <summary>
        /// Gets or sets the password. This is an obsolete authentication key used in
        /// older versions of TreNotes. To safely remove and clear any passwords,
        /// use <see cref="Password2"/>.
        /// </summary>
        /// <value>The password.</value>
        public byte[] Password { get; set; }

        /// <summary>
        /// Gets or sets the encrypted password used as the key for encrypting
        /// and decrypting the database.
        /// </summary>
        /// <value>The encrypted password.</value>
        public EncryptedStore Password2 { get; set; }

        /// <summary>
        /// Gets or sets the file's "Show Due Date" tag setting.
        /// </summary>
        /// <value><c>true</c> if set to show a date indicator for each item with
        /// a due date; otherwise, <c>false</c>.</value>
        public bool ShowDueDate { get; set; }

        /// <summary>
        /// Gets or sets the file's "Hide Completed" status setting.
        /// </summary>
        /// <value><c>true</c> if set to hide items that are completed; otherwise,
        /// <c>false</c>.</value>
        public bool HideCompleted { get; set; }

        /// <summary>
        /// Gets or sets the file's "Show Note" status setting.
        /// </summary>
        /// <value><c>true</c> if set to show a note indicator for each item with
        /// a non-empty note; otherwise, <c>false</c>.</value>
        public bool ShowNote { get; set; }

        /// <summary>
        /// Gets or sets the file's "Show Statistics" status setting.
        /// </summary>
        /// <value><c>true</c> if set to show item count statistics for each item's
        /// child group; otherwise, <c>false</c>.</value>
        public bool ShowStatistics { get; set; }

        /// <summary>
        /// Gets or sets the file's "Show Priority" status setting.
        /// </summary>
        /// <value><c>true</c> if set to show a priority indicator for each item with
        /// an urgent, important or starred priority property set; otherwise,
        /// <c>false</c>.</value>
        public bool ShowPriority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether status is not shown for the item.
        /// </summary>
        /// <value><c>true</c> if status is not shown for the item; otherwise,
        /// <c>false</c>.</value>
        public bool HideNoStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether check box is not shown for the item.
        /// </summary>
        /// <value><c>true</c> if check box is not shown for the item; otherwise,
        /// <c>false</c>.</value>
        public bool HideCheckBox { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether progress bar is not shown for the
        /// item.
        /// </summary>
        /// <value><c>true</c> if progress bar is not shown for the item; otherwise,
        /// <c>false</c>.</value>
        public bool HideProgressBar { get; set; }


        /// <summary>
        /// If set, this specifies the index of the last selected item when the file
        /// was saved. Note that this is an index specifier only; during execution,
        /// this value is obsolete, and should be replaced with a reference to
        /// the actual selected item, via <see cref="CurrentSelection"/>.
        /// </summary>
        /// <value>The last selection.</value>
        public long? LastSelection { get; set; }

        /// <summary>
        /// If set, describes the currently selected item at the time the file
        /// was being edited.
        /// </summary>
        /// <value>The current selection.</value>
        public IItem CurrentSelection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataFile9"/> is
        /// read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the type of the sort performed when sorting
        /// items and the item ordering is Other.
        /// <para/>
        /// <seealso cref="StdItem.ChildrenSort"/>
        /// </summary>
        /// <value>The type of the Other children sort.</value>
        public SortType OtherChildrenSort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sort is ascending.
        /// </summary>
        /// <value><c>true</c> if sort is ascending; otherwise, <c>false</c>.</value>
        public bool OtherSortAscending { get; set; }

        /// <summary>
        /// Gets or sets the presentation view type.
        /// </summary>
        /// <value>The view type.</value>
        public DisplayViewType View { get; set; }

        /// <summary>
        /// Gets or sets the view grouping type when the view is
        /// the group view type.
        /// </summary>
        /// <value>The group view grouping.</value>
        public ViewType GroupViewGrouping { get; set; }

        /// <summary>
        /// Gets or sets the note type.
        /// </summary>
        /// <value>The type of the note.</value>
        public NoteTypes NoteType { get; set; }

        /// <summary>
        /// The previously entered texts for any search type.
        /// </summary>
        /// <value>The previous searches.</value>
        public List<string> PreviousSearches { get; private set; }


        /// <summary>
        /// Gets or sets a value indicating whether sub-items are treated as their own
        /// entries in the notes, outside of the item's actual note. 
        /// </summary>
        /// <value><c>true</c> if [read only notes]; otherwise, <c>false</c>.</value>
        public bool ReadOnlyNotes { get; set; }

        #endregion

        #region construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFile9"/> class.
        /// </summary>
        public DataFile9()
        {
            View = DisplayViewType.DefaultView;
            GroupViewGrouping = ViewType.CategoryView;
            ReadOnlyNotes = false;
            PreviousSearches = new List<string>();
            ItemIDMap = new Dictionary<long, StdItem2>();
            // A null write time means no external-change check until a file is opened or saved.
            LastWriteTime = null;
            // Password2 starts as an empty store, so GetPassword can be called before any password
            // is set.
            Password2 = new EncryptedStore();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DataFile9()
        {
            // The finalizer passes false, so it releases nothing managed.
            this.Dispose(false);
        }

        #endregion

        public string GetFilePath()
        {
            return FilePath;
        }

        #region file operations

        /// <summary>
        /// Initializes the file to its default file content for
        /// an empty new file.
        /// </summary>
        public void CreateNewFile()
        {
            // Close runs first, so an open file's connection and temp files are released.
            Close();
            // The default file is copied as a template from the program folder. No FilePath or
            // LastWriteTime is set here; SaveAs supplies the path.
            string DefaultFile = Path.Combine(Application.StartupPath, "Default.tndx");
            this.PrepareToEdit(DefaultFile);

            ShowDueDate = false;
            HideCompleted = false;
            ShowNote = true;
            ShowStatistics = false;
            ShowPriority = false;
            HideNoStatus = false;
            HideCheckBox = false;
            HideProgressBar = false;

            OtherChildrenSort = SortType.Name;
            OtherSortAscending = true;

            Root = new RootItem();
            Root.Name = TreNotesFileConv.Properties.Resources.NoteTree;
            Root.ChildrenSort = SortType.Manual;
            Root.SortAscending = true;
        }

        /// <summary>
        /// Loads the file specified by the path. The file must be of
        /// actual form .tdb or old form .tndx.
        /// <para />Note that the file will establish a connection
        /// with the .tdb file inside until it is disposed.
        /// </summary>
        public void Open(string path)
        {
            // Close runs first, so a second Open releases the previous connection and temp files.
            Close();
            FilePath = path;
            // The file's read-only attribute sets ReadOnly on each Open.
            this.ReadOnly = (File.GetAttributes(FilePath) & FileAttributes.ReadOnly)
                == FileAttributes.ReadOnly;
            // The write time is taken before copying. It is the baseline that Save compares
            // against.
            LastWriteTime = File.GetLastWriteTimeUtc(FilePath);
            this.PrepareToEdit(FilePath);
            this.Load();
        }

        /// <summary>
        /// Loads the local working instance of the file that has been
        /// created by one of the conceptual save operations.
        /// <para />Note that the file will establish a connection
        /// with the .tdb file inside until it is disposed.
        /// </summary>
        private bool PrepareToEdit(string path)
        {
            // All edits go to a temp copy of the file. The path passed in is only read here.
            this.WorkingPath = Path.GetTempFileName();
            File.Copy(path, WorkingPath, true);
            // Extraction always targets one fixed name in the temp folder. The database is then
            // moved to a random name, so a later extraction does not collide with a file still in
            // use.
            string TempDbFile = Path.Combine(Path.GetTempPath(), DbFileName);
            string TempDbFile2 = Path.Combine(Path.GetTempPath(), "TreNotes.tdb.tmp");
            if (File.Exists(TempDbFile2))
                File.Delete(TempDbFile2);
            // False means only that the zip password was rejected. The CheckZipPassword handler
            // must be attached here, because it is invoked without a null check. If the handler
            // does not pass the check, loading stops with AuthenticationFailedException.
            if (!ExtractDatabase())
            {
                CheckZipPasswordEventArgs e = new CheckZipPasswordEventArgs(false, this);
                this.CheckZipPassword(this, e);
                if (!e.CheckPassed)
                {
                    throw new TreNotes.Exceptions.AuthenticationFailedException();
                }
                this.Password2 = e.Password;
            }
            this.DbPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.Move(TempDbFile, DbPath);

            this.db = new DataAccess();
            this.db.Connect(DbPath);
            // Failures throw instead of returning, so this method always returns true when it
            // returns.
            return true;
        }

        public bool ExtractDatabase()
        {
            string TempDbFile = Path.Combine(Path.GetTempPath(), DbFileName);
            try
            {
                ZipFileOps2.ExtractFile(WorkingPath, DbFileName,
                    TempDbFile, GetPassword());
            }
            catch (ICSharpCode.SharpZipLib.Zip.ZipException ex)
            {
                // Only an invalid-password ZipException maps to false. Every other zip error is
                // rethrown, and other exception types pass through untouched.
                if (ZipFileOps2.IsInvalidPassword(ex))
                {
                    // invalid password
                    return false;
                }
                else
                {
                    // any other exception
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Load a physical database from file.
        /// </summary>
        private void Load()
        {
            bool PasswordChanged = false;

            // Metadata is loaded first because it fills NoteType, Password and LastSelection,
            // which the checks below rely on.
            this.Root = db.LoadMetaData(this);

            // A file with a version above 701 is refused before anything else is loaded from it.
            if (this.db.Version > DataAccess.DbVersion)
                throw new TreNotes.Exceptions.NewVersionRequiredException();

            if (this.NoteType == NoteTypes.RichTextFormat)
            {
                throw new TreNotes.Exceptions.FeatureModeNotSupportedException();
            }

            // A non-null Password means the file still uses the older key. After the user confirms
            // it, the key moves into Password2, the old key is cleared and the file is flagged as
            // modified.
            if (this.Password != null)
            {
                CheckPasswordEventArgs e = new CheckPasswordEventArgs(false, Password);
                this.CheckPassword(this, e);
                if (!e.CheckPassed)
                {
                    throw new TreNotes.Exceptions.AuthenticationFailedException();
                }
                this.Password = null;
                this.Password2 = e.PasswordStore;
                PasswordChanged = true;
                this.Modified = true;
            }

            // Levels fill ItemIDMap, and tags and links are attached through that map, so levels
            // must load first.
            db.LoadLevels(this.Root, this.ItemIDMap);
            db.LoadTags(this.ItemIDMap);
            db.LoadLinks(this.ItemIDMap);
            if (LastSelection.HasValue)
            {
                // A saved selection whose item no longer exists is ignored, and CurrentSelection
                // keeps its value.
                if (ItemIDMap.ContainsKey(LastSelection.Value))
                    CurrentSelection = ItemIDMap[LastSelection.Value];
            }

            db.UpgradeDatabase();

            // The save runs after UpgradeDatabase, so the rewritten file carries both the new key
            // and the upgraded database.
            if (PasswordChanged)
                Save();
        }

        /// <summary>
        /// Save the current database. In case of any conflict, the user is
        /// prompted to resolve the save options.
        /// </summary>
        public void Save()
        {
            if (this.LastWriteTime != null)
            {
                bool Changed = false;
                try
                {
                    if (this.LastWriteTime != File.GetLastWriteTimeUtc(FilePath))
                        Changed = true;
                }
                catch (IOException)
                {
                    // The file path is not available.
                }
                if (Changed)
                {
                    IsExternalChangedDialogShown = true;
                    ExternalChangeEventArgs args = new ExternalChangeEventArgs(
                        FileChangeActions.Cancel, string.Empty);
                    if (ExternalChanged != null)
                        ExternalChanged(this, args);
                    // The flag is true only while the handler runs, so callers can tell that the
                    // prompt is open.
                    IsExternalChangedDialogShown = false;
                    switch (args.Action)
                    {
                        case FileChangeActions.SaveAs:
                            this.FilePath = args.NewFilename;
                            break;
                        case FileChangeActions.Cancel:
                            // Cancel and Reload both leave without writing anything. Reloading is
                            // left to the handler's caller.
                            return;
                        case FileChangeActions.Reload:
                            return;
                    }
                }
            }
            // Save the file state: tree level panel
            // position, last selected item, etc.
            if (CurrentSelection != null)
                LastSelection = CurrentSelection.ItemID;
            db.SaveMetaData(this, this.Root);

            // Save physical database and levels.
            db.SaveLevels(Root);
            // The connection is closed before the database file is moved and zipped, so the file
            // is not held open during those steps.
            db.Close();

            // update zip file
            string tempdb = Path.Combine(Path.GetTempPath(), DbFileName);
            try
            {
                // The database is moved to the fixed temp name for the zip update, then moved back
                // so DbPath points at it again for the reconnect below.
                File.Move(DbPath, tempdb);
                ZipFileOps2.UpdateFile(WorkingPath, DbFileName, tempdb, GetPassword());

                // save modified data file
                File.Move(tempdb, DbPath);
                // The working copy replaces the user's file only when something changed. An
                // unmodified save rewrites only the working copy.
                if (FilePath != null && Modified)
                {
                    File.Copy(WorkingPath, FilePath, true);
                }
                this.Modified = false;

                // prepare for possible external change detection
                LastWriteTime = File.GetLastWriteTimeUtc(FilePath);
            }
            finally
            {
                // A failed zip update leaves the database at the temp name; it goes back first.
                if (!File.Exists(DbPath))
                    File.Move(tempdb, DbPath);
                // reconnect db
                db.Connect(DbPath);
            }
        }

        public void SaveAs(string NewPath)
        {
            FilePath = NewPath;
            LastWriteTime = null;
            Modified = true;
            Save();
        }

        /// <summary>
        /// Closes the file and resets the file to the default file content
        /// for an empty new file.
        /// </summary>
        public void Close()
        {
            // The connection is closed before its database file is deleted. The user's file at
            // FilePath is never touched, and unsaved changes are discarded.
            if (db != null)
            {
                db.Close();
                db = null;
            }
            if (DbPath != null)
            {
                File.Delete(DbPath);
                DbPath = null;
            }
            if (WorkingPath != null)
            {
                File.Delete(WorkingPath);
                WorkingPath = null;
            }
            // Resetting the flag raises ModifiedChanged unless IgnoreChanges is set.
            Modified = false;
        }

        #endregion

        #region item operations

        public ItemCategory AddCategory(string Name, Nullable<System.Drawing.Color> colour)
        {
            Modified = true;
            return db.AddCategory(Name, colour);
        }

        public IItem AddItem(int Level, IItem Selection, StdItem2 NewItem)
        {
            Modified = true;

            db.AddItem(NewItem);

            IItem Parent = null;

            // Only levels 0, 1 and 2 are handled. Level 0 inserts right after Selection among its
            // siblings. Level 1 appends as the last child of Selection. Level 2 appends as the
            // last child of the root.
            switch (Level)
            {
                case 0:
                    Parent = Selection.Parent;
                    if (Parent == null)
                    {
                        // if selection has no parent, set root as parent
                        Parent = this.Root;
                        Root.Add(NewItem);
                    }
                    else
                    {
                        // The cast requires Selection to be a StdItem2 when it has a parent.
                        Parent.Insert(Parent.IndexOf((StdItem2)Selection) + 1, NewItem);
                    }
                    break;
                case 1:
                    // Child of root? It is possible to add a child item to
                    // the root item, as long as the user has expanded the root.
                    Parent = Selection;
                    Parent.Add(NewItem);
                    break;
                case 2:
                    // always add item to top level when Level = 2
                    Selection = this.Root;
                    Parent = Selection;
                    Parent.Add(NewItem);
                    break;
            }
            if (Parent.ChildrenSort != SortType.Manual)
            {
                Parent.Sort(new ItemComparer(Parent.ChildrenSort, Parent.SortAscending));
            }
            // The parent's status is updated before the ancestors are re-sorted, so their progress
            // ordering sees the new state.
            Parent.UpdateStatus();
            // Only ancestors sorted by Progress can change order when a child is added. The walk
            // stops at the first ancestor sorted any other way.
            for (IItem Grandpa = Parent.Parent;
                Grandpa != null && Grandpa.ChildrenSort == SortType.Progress;
                Grandpa = Grandpa.Parent)
            {
                Grandpa.Sort(new ItemComparer(Grandpa.ChildrenSort, Grandpa.SortAscending));
            }

            return Parent;
        }

        /// <summary>
        /// Add item without updating parent container.
        /// </summary>
        public void AddItem(StdItem2 item)
        {
            Modified = true;

            db.AddItem(item);
            // This overload registers the item in ItemIDMap. Adding an item ID that is already
            // present throws.
            ItemIDMap.Add(item.ItemID, item);
        }

        public void UpdateItemProperties(StdItem2 item)
        {
            db.UpdateItem(item);

            Modified = true;
        }

        /// <summary>
        /// Update item without updating parent container.
        /// </summary>
        public void UpdateItemOnly(StdItem2 item)
        {
            db.UpdateItem(item);
            Modified = true;
        }

        /// <summary>
        /// Update item with updating parent container.
        /// </summary>
        public void UpdateItem(StdItem2 item)
        {
            // item.Parent must be set; an item with no parent cannot be updated through this
            // method.
            IItem Parent = item.Parent;

            db.UpdateItem(item);

            if (Parent.ChildrenSort != SortType.Manual)
            {
                Parent.Sort(new ItemComparer(Parent.ChildrenSort, Parent.SortAscending));
            }

            // As in AddItem, re-sorting climbs only through consecutive ancestors sorted by
            // Progress.
            for (Parent = Parent.Parent; Parent != null
                && Parent.ChildrenSort == SortType.Progress;
                Parent = Parent.Parent)
            {
                Parent.Sort(new ItemComparer(Parent.ChildrenSort, Parent.SortAscending));
            }

            this.Modified = true;
        }

        /// <summary>
        /// Delete an item.
        /// </summary>
        public void DeleteItem(StdItem2 item)
        {
            Modified = true;

            db.DeleteItem(item.ItemID);
            ItemIDMap.Remove(item.ItemID);
            // Descendants are removed depth-first and flagged Deleted. Only the item itself is
            // removed from ItemIDMap here.
            DeleteBranch(item);
        }

        private void DeleteBranch(IItem Parent)
        {
            // Recursion depth equals the depth of the branch.
            foreach (StdItem2 item in Parent)
            {
                db.DeleteItem(item.ItemID);
                item.Deleted = true;
                if (item.Count > 0)
                    DeleteBranch(item);
            }
        }

        public void AddLink(long ItemID, LinkItem2 link, int Position)
        {
            Modified = true;
            db.AddLink(ItemID, link, Position);
        }

        /// <summary>
        /// Update item without updating parent container.
        /// </summary>
        public void UpdateLink(long ItemID, LinkItem2 link)
        {
            Modified = true;
            db.UpdateLink(ItemID, link);
        }

        public void UpdateLink(long ItemID, LinkItem2 link, int Position)
        {
            Modified = true;
            db.UpdateLink(ItemID, link, Position);
        }

        public void DeleteLink(long LinkID)
        {
            Modified = true;
            db.DeleteLink(LinkID);
        }

        public void DeleteItemLinks(long ItemID)
        {
            Modified = true;
            db.DeleteItemLinks(ItemID);
        }

        public ItemCategory GetCategory(long CategoryID)
        {
            return db.GetCategory(CategoryID);
        }

        public List<ItemCategory> GetCategories()
        {
            return db.GetCategories();
        }

        public void AddTag(ItemTag tag)
        {
            Modified = true;
            db.AddTag(tag);
        }

        public void DeleteItemTags(long ItemID)
        {
            Modified = true;
            db.DeleteItemTags(ItemID);
        }

        /// <summary>
        /// Adds the search text. <para />
        /// This method will only add the search text if it is either
        /// new for its ItemType, or if it is not the most recent search.
        /// <para />
        /// This method is different from the "Set" pattern in that
        /// if the text has an identical value to an item in the list,
        /// it will add the existing value as a new record, to move
        /// it to the top of the list. This prevents a flood of old
        /// values entered into the search box. The values remaining
        /// will be underlying values on which the user regularly
        /// bases searches.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="ItemType">Type of the item.</param>
        /// <returns></returns>
        public long AddSearchText(string text, int ItemType)
        {
            // The local flag shadows the property. It can only raise the file's modified state to
            // true, never clear it. For example, if the file is already modified and the database
            // reports false, the file stays modified.
            bool Modified;
            long ID = db.AddSearchText(text, ItemType, out Modified);
            if (!this.Modified)
                this.Modified = Modified;
            return ID;
        }

        public void ClearSearchTexts(int ItemType)
        {
            Modified = true;
            db.ClearSearchTexts(ItemType);
        }

        /// <summary>
        /// Gets the search texts in an ordered list based on their
        /// DateLastModified.
        /// </summary>
        /// <param name="ItemType">Type of the item.</param>
        /// <returns></returns>
        public List<string> GetSearchTexts(int ItemType)
        {
            return db.GetSearchTexts(ItemType);
        }

        public List<ItemTag> GetAllTags()
        {
            return db.GetAllTags();
        }

        public bool IsItemHasAllTags(long ItemID, List<ItemTag> Tags)
        {
            return db.IsItemHasAllTags(ItemID, Tags);
        }

        public List<ItemCategory> GetUnusedCategories()
        {
            return db.GetUnusedCategories();
        }

        public List<ItemTag> GetUnusedTags()
        {
            return db.GetUnusedTags();
        }

        public void DeleteCategory(long CategoryID)
        {
            db.DeleteCategory(CategoryID);
            this.Modified = true;
        }

        public void DeleteTag(long TagID)
        {
            db.DeleteTag(TagID);
            this.Modified = true;
        }

        #endregion

        #region upgrade

        #region misc

        public static byte[] GeneratePasswordHash(string pwd)
        {
            // The password is hashed as UTF-16 little-endian bytes, giving a 32-byte SHA-256
            // digest. The same text hashed in another encoding gives a different result.
            using (System.Security.Cryptography.SHA256Managed sha = new System.Security.Cryptography.SHA256Managed())
            {
                return sha.ComputeHash(System.Text.Encoding.Unicode.GetBytes(pwd));
            }
        }

        /// <summary>
        /// Gets the password as a string.
        /// </summary>
        /// <returns></returns>
        public string GetPassword()
        {
            // This plain string is the zip password used for both extracting and updating the
            // file.
            return this.Password2.GetData();
        }

        public void SetPassword(char[] pwd)
        {
            // A store is created on demand when none exists.
            if (Password2 == null)
                Password2 = new EncryptedStore();
            Password2.SetData(pwd);
        }

        public static void ConvertBranchNote(
            Fann.Windows.RichTextControl.RichTextCtrl Ctrl, NoteTypes FromType,
            NoteTypes ToType, IItem Parent)
        {
            // Only the descendants of Parent are converted, not Parent itself. Items with a null
            // note are skipped, but their children are still visited.
            foreach (StdItem2 item in Parent)
            {
                if (item.Note != null)
                {
                    switch (FromType)
                    {
                        case NoteTypes.PlainText:
                        case NoteTypes.TextileFormat:
                            // Plain or Textile notes change only when the target is rich text.
                            // They pass through the control's Text and are read back as Rtf, which
                            // overwrites whatever the control held before.
                            if (ToType == NoteTypes.RichTextFormat)
                            {
                                Ctrl.Text = item.Note;
                                item.Note = Ctrl.Rtf;
                            }
                            break;
                        case NoteTypes.RichTextFormat:
                            // Rich text is always turned into plain text here, whatever ToType is.
                            Ctrl.Rtf = item.Note;
                            item.Note = Ctrl.Text;
                            break;
                    }
                }
                if (item.Count > 0)
                    ConvertBranchNote(Ctrl, FromType, ToType, item);
            }
        }

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="DataFile9"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method, based on http://msdn.microsoft.com/library/ms244737.aspx.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!this.disposed)
            {
                // Close, and with it the temp file deletion, runs only from an explicit Dispose,
                // never from the finalizer.
                if (disposing)
                {
                    // Dispose managed resources.
                    Close();
                }

                this.disposed = true;
            }
        }

        #endregion
    }
}
