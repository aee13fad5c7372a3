using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Globalization;
using DordeLin.Extensions;
using System.Drawing;
using System.Data;

namespace TreNotes{
	internal class DataAccess{
		public const int DbVersion = 701;

		#region Properties

		private SQLiteConnection connection;
		public int Version{ get; private set; }

		#endregion

		public DataAccess(){}

		public void Connect(string DbPath){
			this.connection = new SQLiteConnection("Data Source=\"" + DbPath + "\";Foreign Keys=True");
			this.connection.Open();
			// The provider applies Foreign Keys only to turn them off, and Debian's libsqlite3
			// starts with them off, so they are turned on here.
			using(SQLiteCommand cmd = new SQLiteCommand("PRAGMA foreign_keys = ON", this.connection))
				cmd.ExecuteNonQuery();
		}

		public void Close(){
			if(this.connection.State == System.Data.ConnectionState.Open)
				this.connection.Close();
		}

		public bool UpgradeDatabase(){
			bool upgraded = false;
			// Only version 700 is upgraded, by one step to DbVersion; any other stored version is
			// left as it is and false is returned. The new ListOrder column stays empty until
			// SaveLevels next fills it.
			if(this.Version == 700){
				// Add ListOrder colum to Levels table
				using(SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE Levels ADD COLUMN ListOrder", this.connection))
					cmd.ExecuteNonQuery();
				// Only the in-memory Version changes here; the stored FileData.Version is
				// rewritten only when SaveMetaData runs.
				this.Version = DataAccess.DbVersion;
				upgraded = true;
			}
			return upgraded;
		}

		public SQLiteTransaction BeginTransaction(){
			return this.connection.BeginTransaction();
		}

		#region Meta Data

		public RootItem LoadMetaData(DataFile9 File){
			// Stays at DbVersion when FileData has no row, so a file without a FileData row is
			// treated as current.
			this.Version = DataAccess.DbVersion;
			RootItem Root = null;
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM FileData", this.connection)){
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						if(Reader.Read()){
							this.Version = Reader.GetInt32(Reader.GetOrdinal("Version"));
							File.Password = Reader.GetBlob("Password");
						}
					}finally{
						Reader.Close();
					}
				}
			}
			// Each FileValues row holds a value code plus either an integer in column 1 or text in
			// column 2. Codes not listed are skipped, and a setting with no row keeps the value
			// File already had.
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT ValueCode, ValueInt, ValueText FROM FileValues", this.connection)){
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						while(Reader.Read()){
							switch((ValueCodes)Reader.GetInt32(0)){
								case ValueCodes.RootTitleValue:
									// A RootItem exists only when a RootTitleValue row is read,
									// and null is returned without one. The RootSort rows use
									// Root, so they must be read after the title row; rows have no
									// ORDER BY here, which relies on the table returning them in
									// insert order, as SaveMetaData writes the title first.
									Root = new RootItem();
									Root.Name = Reader.GetString(2);
									break;
								case ValueCodes.OtherSortValue:
									File.OtherChildrenSort = (SortType)Reader.GetInt32(1);
									break;
								case ValueCodes.OtherSortAscendingValue:
									File.OtherSortAscending = Reader.GetBoolean(1);
									break;
								case ValueCodes.ShowDueDateValue:
									File.ShowDueDate = Reader.GetBoolean(1);
									break;
								case ValueCodes.HideCompletedValue:
									File.HideCompleted = Reader.GetBoolean(1);
									break;
								case ValueCodes.ShowNoteValue:
									File.ShowNote = Reader.GetBoolean(1);
									break;
								case ValueCodes.ShowStatisticsValue:
									File.ShowStatistics = Reader.GetBoolean(1);
									break;
								case ValueCodes.ShowPriorityValue:
									File.ShowPriority = Reader.GetBoolean(1);
									break;
								case ValueCodes.NoteTypeValue:
									File.NoteType = (NoteTypes)Reader.GetInt32(1);
									break;
								case ValueCodes.HideNoStatusValue:
									File.HideNoStatus = Reader.GetBoolean(1);
									break;
								case ValueCodes.HideCheckBoxValue:
									File.HideCheckBox = Reader.GetBoolean(1);
									break;
								case ValueCodes.HideProgressBarValue:
									File.HideProgressBar = Reader.GetBoolean(1);
									break;
								case ValueCodes.LastSelectionValue:
									// A NULL integer means no last selection; SaveMetaData writes
									// the code with both value columns NULL for that case.
									if(Reader.IsDBNull(1))
										File.LastSelection = null;
									else
										File.LastSelection = Reader.GetInt64(1);
									break;
								case ValueCodes.ViewValue:
									File.View = (DisplayViewType)Reader.GetInt32(1);
									break;
								case ValueCodes.RootSortValue:
									Root.ChildrenSort = (SortType)Reader.GetInt32(1);
									break;
								case ValueCodes.RootSortAscendingValue:
									Root.SortAscending = Reader.GetBoolean(1);
									break;
								case ValueCodes.DetailGroupingValue:
									File.GroupViewGrouping = (ViewType)Reader.GetInt32(1);
									break;
							}
						}
					}finally{
						Reader.Close();
					}
				}
			}
			return Root;
		}

		public void SaveMetaData(DataFile9 File, RootItem Root){
			using(SQLiteTransaction tran = this.BeginTransaction()){
				// The UPDATE has no WHERE, so every FileData row gets the current DbVersion and
				// password; with no row present, nothing is written.
				using(SQLiteCommand cmd = new SQLiteCommand("UPDATE FileData SET Version = @Version, Password = @Password", this.connection)){
					cmd.Transaction = tran;
					cmd.Parameters.AddWithValue("@Version", DataAccess.DbVersion);
					if(File.Password == null)
						cmd.Parameters.AddWithValue("@Password", DBNull.Value);
					else
						cmd.Parameters.AddWithValue("@Password", File.Password);
					cmd.ExecuteNonQuery();
				}
				// FileValues is cleared and rewritten in full in the same transaction as the
				// version update, so it never holds duplicate codes or a mix of old and new
				// settings after a commit.
				using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM FileValues", this.connection)){
					cmd.Transaction = tran;
					cmd.ExecuteNonQuery();
				}
				// The root title row is written first so that, in read-back order, Root is created
				// before the root sort rows that use it.
				this.AddMetaValue(tran, ValueCodes.RootTitleValue, Root.Name);
				this.AddMetaValue(tran, ValueCodes.OtherSortValue, (int)File.OtherChildrenSort);
				this.AddMetaValue(tran, ValueCodes.OtherSortAscendingValue, File.OtherSortAscending);
				this.AddMetaValue(tran, ValueCodes.ShowDueDateValue, File.ShowDueDate);
				this.AddMetaValue(tran, ValueCodes.HideCompletedValue, File.HideCompleted);
				this.AddMetaValue(tran, ValueCodes.ShowNoteValue, File.ShowNote);
				this.AddMetaValue(tran, ValueCodes.ShowStatisticsValue, File.ShowStatistics);
				this.AddMetaValue(tran, ValueCodes.ShowPriorityValue, File.ShowPriority);
				this.AddMetaValue(tran, ValueCodes.NoteTypeValue, (int)File.NoteType);
				this.AddMetaValue(tran, ValueCodes.HideNoStatusValue, File.HideNoStatus);
				this.AddMetaValue(tran, ValueCodes.HideCheckBoxValue, File.HideCheckBox);
				this.AddMetaValue(tran, ValueCodes.HideProgressBarValue, File.HideProgressBar);
				if(File.LastSelection == null)
					this.AddMetaValue(tran, ValueCodes.LastSelectionValue);
				else
					this.AddMetaValue(tran, ValueCodes.LastSelectionValue, (long)File.LastSelection);
				this.AddMetaValue(tran, ValueCodes.ViewValue, (int)File.View);
				this.AddMetaValue(tran, ValueCodes.RootSortValue, (int)Root.ChildrenSort);
				this.AddMetaValue(tran, ValueCodes.RootSortAscendingValue, Root.SortAscending);
				this.AddMetaValue(tran, ValueCodes.DetailGroupingValue, (int)File.GroupViewGrouping);
				tran.Commit();
			}
		}

		/// <summary>
		/// Booleans are stored in the integer column and read back with GetBoolean.
		/// </summary>
		private void AddMetaValue(SQLiteTransaction tran, ValueCodes ValueCode, bool Value){
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO FileValues VALUES (@ValueCode, @ValueInt, NULL)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ValueCode", (int)ValueCode);
				cmd.Parameters.AddWithValue("@ValueInt", Value);
				cmd.ExecuteNonQuery();
			}
		}

		private void AddMetaValue(SQLiteTransaction tran, ValueCodes ValueCode, long Value){
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO FileValues VALUES (@ValueCode, @ValueInt, NULL)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ValueCode", (int)ValueCode);
				cmd.Parameters.AddWithValue("@ValueInt", Value);
				cmd.ExecuteNonQuery();
			}
		}

		private void AddMetaValue(SQLiteTransaction tran, ValueCodes ValueCode, string Value){
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO FileValues VALUES (@ValueCode, NULL, @ValueText)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ValueCode", (int)ValueCode);
				cmd.Parameters.AddWithValue("@ValueText", Value);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Writes the code with both value columns NULL, which marks a value as unset.
		/// </summary>
		private void AddMetaValue(SQLiteTransaction tran, ValueCodes ValueCode){
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO FileValues VALUES (@ValueCode, NULL, NULL)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ValueCode", (int)ValueCode);
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Levels

		// Load the row ID and level of each of the items from the database
		public void LoadLevels(RootItem Root, System.Collections.Generic.Dictionary<long, StdItem2> IdToItemMap){
			const string SqlWithoutListOrder = "SELECT Levels.Level AS Level, Items.ItemID AS ItemID, Items.Name AS Name, Items.Priority AS Priority, Items.Icon AS Icon, Items.Colour AS Colour, Items.Bold AS Bold, Items.Italic AS Italic, Items.ShowIcon AS ShowIcon, Items.StatusType AS StatusType, Items.AutoUpdate AS AutoUpdate, Items.Progress AS Progress, Items.TaskDate AS TaskDate, Items.TaskDuration AS TaskDuration, Items.DurationType AS DurationType, Items.ReminderDate AS ReminderDate, Items.Expanded AS Expanded, Items.ChildrenSort AS ChildrenSort, Items.SortAscending AS SortAscending, Items.CreatedTime AS CreatedTime, Items.CompletedTime AS CompletedTime, Items.Note AS Note, Items.CategoryID AS CategoryID, Categories.Name AS CategoryName FROM Items INNER JOIN Levels ON Levels.ItemID = Items.ItemID LEFT JOIN Categories ON Items.CategoryID = Categories.CategoryID";
			const string Sql = "SELECT Levels.Level AS Level, Items.ItemID AS ItemID, Items.Name AS Name, Items.Priority AS Priority, Items.Icon AS Icon, Items.Colour AS Colour, Items.Bold AS Bold, Items.Italic AS Italic, Items.ShowIcon AS ShowIcon, Items.StatusType AS StatusType, Items.AutoUpdate AS AutoUpdate, Items.Progress AS Progress, Items.TaskDate AS TaskDate, Items.TaskDuration AS TaskDuration, Items.DurationType AS DurationType, Items.ReminderDate AS ReminderDate, Items.Expanded AS Expanded, Items.ChildrenSort AS ChildrenSort, Items.SortAscending AS SortAscending, Items.CreatedTime AS CreatedTime, Items.CompletedTime AS CompletedTime, Items.Note AS Note, Items.CategoryID AS CategoryID, Categories.Name AS CategoryName FROM Items INNER JOIN Levels ON Levels.ItemID = Items.ItemID LEFT JOIN Categories ON Items.CategoryID = Categories.CategoryID ORDER BY Levels.ListOrder";
			StdItem2 ItemToAdd = null;   // The item currently being added to
			IItem ItemToAddTo;        // The parent of the item being added to
			IItem CurrentParent = Root;
			int CurrentLevel = 1;     // Level of the first child of the root

			// Files at version 700 have no Levels.ListOrder column yet, so SqlWithoutListOrder omits the
			// ORDER BY and rows come back in the database's natural order; every later version sorts
			// by ListOrder. Picking by Version means LoadMetaData must already have run.
			using(SQLiteCommand cmd = new SQLiteCommand(this.Version == 700 ? SqlWithoutListOrder : Sql, this.connection)){
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						while(Reader.Read()){
							// Parent of Item to add to. Is ItemToAdd if has just been added to, otherwise Root
							if(ItemToAdd == null){
								ItemToAddTo = Root;
							}else
								ItemToAddTo = ItemToAdd;
							// Create the item
							ItemToAdd = new StdItem2(Reader);
							// Add the ItemID and Item to map
							IdToItemMap[ItemToAdd.ItemID] = ItemToAdd;
							// If it belongs in the Current parent
							if(CurrentLevel == ItemToAdd.Level)
								CurrentParent.Add(ItemToAdd);
							// else if it belongs in a subchild of the current item
							else if(CurrentLevel + 1 == ItemToAdd.Level){
								// A level one deeper than CurrentLevel means the previous row is
								// the new parent, so the walk descends by exactly one step.
								CurrentParent = ItemToAddTo;
								CurrentParent.Add(ItemToAdd);
								CurrentLevel++;
							// else if it belongs in ont the parent or higher
							}else if(CurrentLevel > ItemToAdd.Level){
								// Climb one Parent per level dropped; going from level 4 to level
								// 2 walks up twice before adding.
								for(; CurrentLevel > ItemToAdd.Level; CurrentLevel--)
									CurrentParent = CurrentParent.Parent;
								CurrentParent.Add(ItemToAdd);
							// else there is missing level numbers in the map, stop reading to prevent an endless loop
							}else
								break;
						}
					}finally{
						Reader.Close();
					}
				}
			}
		}

		// Write the item levels to the database
		public void SaveLevels(RootItem Root){
			// ListOrder starts at 1 and is shared over the whole tree, so parents and children get
			// one global depth-first sequence, the order LoadLevels reads back and rebuilds from.
			long Pos = 1;
			using(SQLiteTransaction tran = this.BeginTransaction()){
				// Clear the table
				using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Levels", this.connection)){
					cmd.Transaction = tran;
					cmd.ExecuteNonQuery();
				}

				// Save the child items
				this.SaveBranch(Root, Pos, tran);

				tran.Commit();
			}
		}

		// Recursively write branch items
		private long SaveBranch(IItem Parent, long Pos, SQLiteTransaction tran){
			// For each of the items children
			foreach(StdItem2 item in Parent){
				// Write the level data for the child item
				using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Levels (ItemID, Level, ListOrder) VALUES (@ItemID, @Level, @ListOrder)", this.connection)){
					cmd.Transaction = tran;
					cmd.Parameters.AddWithValue("@ItemID", item.ItemID);
					// item.Level is stored as the item holds it, with no check against its real
					// depth in the tree; LoadLevels depends on these values being consistent
					// depths.
					cmd.Parameters.AddWithValue("@Level", item.Level);
					cmd.Parameters.AddWithValue("@ListOrder", Pos++);
					cmd.ExecuteNonQuery();
				}
				// If the child has child items, recurse to write them
				if(item.Count > 0)
					Pos = SaveBranch(item, Pos, tran);
			}
			return Pos;
		}

		#endregion

		#region Items

		public void AddItem(StdItem2 item){
			// Create a transaction
			using(SQLiteTransaction tran = this.BeginTransaction()){
				using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Items (Name, Priority, Icon, Colour, Bold, Italic, ShowIcon, StatusType, AutoUpdate, Progress, TaskDate, TaskDuration, DurationType, ReminderDate, Expanded, ChildrenSort, SortAscending, CreatedTime, CompletedTime, Note, CategoryID) VALUES (@Name, @Priority, @Icon, @Colour, @Bold, @Italic, @ShowIcon, @StatusType, @AutoUpdate, @Progress, @TaskDate, @TaskDuration, @DurationType, @ReminderDate, @Expanded, @ChildrenSort, @SortAscending, @CreatedTime, @CompletedTime, @Note, @CategoryID)", this.connection)){
					cmd.Transaction = tran;
					SetItemParams(cmd, item);
					cmd.ExecuteNonQuery();
				}
				// last_insert_rowid() is per connection and read straight after the INSERT in the
				// same transaction, so it gives this item's new ID.
				using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
					cmd.Transaction = tran;
					object Id = cmd.ExecuteScalar();
					// The -1 is overwritten on the next line, so a DBNull result reaches
					// Convert.ToInt64 either way.
					if(Convert.IsDBNull(Id)){
						item.ItemID = -1;
					}
					item.ItemID = Convert.ToInt64(Id);
				}

				// The tags are written with the new ID inside the same transaction, so a failure
				// rolls back the item row as well.
				SetItemTags(item.ItemID, item.Tags, tran);

				// Commit the transaction
				tran.Commit();
			}
		}

		public void UpdateItem(StdItem2 item){
			using(SQLiteTransaction tran = this.BeginTransaction()){
				// Update the item details
				using(SQLiteCommand cmd = new SQLiteCommand("UPDATE Items SET Name = @Name, Priority = @Priority, Icon = @Icon, Colour = @Colour, Bold = @Bold, Italic = @Italic, ShowIcon = @ShowIcon, StatusType = @StatusType, AutoUpdate = @AutoUpdate, Progress = @Progress, TaskDate = @TaskDate, TaskDuration = @TaskDuration, DurationType = @DurationType, ReminderDate = @ReminderDate, Expanded = @Expanded, ChildrenSort = @ChildrenSort, SortAscending = @SortAscending, CompletedTime = @CompletedTime, Note = @Note, CategoryID = @CategoryID WHERE ItemID = @ItemID", this.connection)){
					cmd.Transaction = tran;
					SetItemParams(cmd, item);
					// CreatedTime is also added by SetItemParams; the UPDATE text has no
					// @CreatedTime, so the stored created time never changes after the insert.
					cmd.Parameters.AddWithValue("@ItemID", item.ItemID);
					cmd.ExecuteNonQuery();
				}
				this.SetItemTags(item.ItemID, item.Tags, tran);
				tran.Commit();
			}
		}

		public void DeleteItem(long ItemID){
			// Delete the record from the database
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Items WHERE ItemID = @ItemID", this.connection)){
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				cmd.ExecuteNonQuery();
			}
		}

		// Set the parameters needed by Add and Update item
		private void SetItemParams(SQLiteCommand cmd, StdItem2 item){
			// Assign parameters
			cmd.Parameters.AddWithValue("@Name", item.Name);
			cmd.Parameters.AddWithValue("@Priority", item.Priority);
			cmd.Parameters.AddWithValue("@Icon", item.IconIndex);
			// The colour is stored as one ARGB integer from ToArgb.
			cmd.Parameters.AddWithValue("@Colour", item.TextColour.ToArgb());
			cmd.Parameters.AddWithValue("@Bold", item.Bold);
			cmd.Parameters.AddWithValue("@Italic", item.Italic);
			cmd.Parameters.AddWithValue("@ShowIcon", item.ShowIcon);
			cmd.Parameters.AddWithValue("@StatusType", (int)item.StatusType);
			cmd.Parameters.AddWithValue("@AutoUpdate", item.AutoUpdate);
			cmd.Parameters.AddWithValue("@Progress", item.Progress);
			if(item.TaskDate == null)
				cmd.Parameters.AddWithValue("@TaskDate", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@TaskDate", item.TaskDate);
			if(item.TaskDuration == null)
				cmd.Parameters.AddWithValue("@TaskDuration", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@TaskDuration", item.TaskDuration);
			if(item.DurationType == null)
				cmd.Parameters.AddWithValue("@DurationType", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@DurationType", item.DurationType);
			if(item.ReminderDate == null)
				cmd.Parameters.AddWithValue("@ReminderDate", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@ReminderDate", item.ReminderDate);
			cmd.Parameters.AddWithValue("@Expanded", item.Expanded);
			cmd.Parameters.AddWithValue("@ChildrenSort", item.ChildrenSort);
			cmd.Parameters.AddWithValue("@SortAscending", item.SortAscending);
			if(item.CompletedTime == null)
				cmd.Parameters.AddWithValue("@CompletedTime", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@CompletedTime", item.CompletedTime);
			if(item.Note == null)
				cmd.Parameters.AddWithValue("@Note", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@Note", item.Note);
			if(item.Category == null)
				cmd.Parameters.AddWithValue("@CategoryID", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@CategoryID", item.Category.CategoryID);
			cmd.Parameters.AddWithValue("@CreatedTime", item.CreatedTime);
		}

		/// <summary>
		/// Category names are unique by lookup: an existing name returns its stored ID and the
		/// colour argument is ignored. The check and the insert are separate statements with no
		/// transaction.
		/// </summary>
		public ItemCategory AddCategory(string Name, Color? colour){
			ItemCategory category = new ItemCategory(Name);
			// Check if the name already exists in the table
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT CategoryID FROM Categories WHERE Name = @Name", this.connection)){
				cmd.Parameters.AddWithValue("@Name", Name);
				object CategoryIDObj = cmd.ExecuteScalar();
				// If the name already exixsts, return it
				if(CategoryIDObj != null  &&  !Convert.IsDBNull(CategoryIDObj)){
					// A direct cast, so the stored CategoryID must come back as a 64-bit integer.
					category.CategoryID = (long)CategoryIDObj;
					return category;
				}
			}
			// Add the record to the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Categories (Name, Colour) VALUES (@Name, @Colour)", this.connection)){
				cmd.Parameters.AddWithValue("@Name", Name);
				if(colour == null)
					cmd.Parameters.AddWithValue("@Colour", DBNull.Value);
				else
					cmd.Parameters.AddWithValue("@Colour", colour.Value.ToArgb());
				cmd.ExecuteNonQuery();
			}
			// Get the ID of the new entry
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
				object CategoryIDObj = cmd.ExecuteScalar();
				// Returns null instead of a category with no ID when no row ID can be read.
				if(Convert.IsDBNull(CategoryIDObj))
					return null;
				else
					category.CategoryID = Convert.ToInt64(CategoryIDObj);
				return category;
			}
		}

		public ItemCategory GetCategory(long CategoryID){
			// Get the name of the category
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT Name FROM Categories WHERE CategoryID = @CategoryID", this.connection)){
				cmd.Parameters.AddWithValue("@CategoryID", CategoryID);
				// A missing ID gives a null Name, still wrapped in a new ItemCategory.
				string Name = (string)cmd.ExecuteScalar();
				return new ItemCategory(CategoryID, Name);
			}
		}

		public void DeleteCategory(long CategoryID){
			// Delete the row from the Categories table
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Categories WHERE CategoryID = @CategoryID", this.connection)){
				cmd.Parameters.AddWithValue("@CategoryID", CategoryID);
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Links

		// Add a link to the database
		public void AddLink(long ItemID, LinkItem2 link, int Position){
			// Insert the record into the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Links (ItemID, Name, Type, Link, LinkItemID, OriginalFilename, ListOrder) VALUES (@ItemID, @Name, @Type, @Link, @LinkItemID, @OriginalFilename, @ListOrder)", this.connection)){
				SetLinkParams(cmd, link, ItemID);
				cmd.Parameters.AddWithValue("@ListOrder", Position);
				cmd.ExecuteNonQuery();
			}
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
				object Id = cmd.ExecuteScalar();
				// The -1 is overwritten straight after, as in AddItem.
				if(Convert.IsDBNull(Id)){
					link.LinkID = -1;
				}
				link.LinkID = Convert.ToInt64(Id);
			}
		}

		// Set the SQL parameters for a link
		private void SetLinkParams(SQLiteCommand cmd, LinkItem2 link, long ItemID){
			cmd.Parameters.AddWithValue("@ItemID", ItemID);
			if(link.Name == null)
				cmd.Parameters.AddWithValue("@Name", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@Name", link.Name);
			cmd.Parameters.AddWithValue("@Type", link.Type);
			if(link.Link == null)
				cmd.Parameters.AddWithValue("@Link", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@Link", link.Link);
			if(link.LinkedItemID == null)
				cmd.Parameters.AddWithValue("@LinkItemID", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@LinkItemID", link.LinkedItemID);
			if(link.OriginalFilename == null)
				cmd.Parameters.AddWithValue("@OriginalFilename", DBNull.Value);
			else
				cmd.Parameters.AddWithValue("@OriginalFilename", link.OriginalFilename);
		}

		// Update a link int the database
		public void UpdateLink(long ItemID, LinkItem2 link){
			// Update the record in the database
			using(SQLiteCommand cmd = new SQLiteCommand("UPDATE Links SET ItemID = @ItemID, Name = @Name, Type = @Type, Link = @Link, LinkItemID = @LinkItemID, OriginalFilename = @OriginalFilename WHERE LinkID = @LinkID", this.connection)){
				cmd.Parameters.AddWithValue("@LinkID", link.LinkID);
				SetLinkParams(cmd, link, ItemID);
				cmd.ExecuteNonQuery();
			}
		}

		// Update a link int the database
		public void UpdateLink(long ItemID, LinkItem2 link, int Position){
			// Update the record in the database
			using(SQLiteCommand cmd = new SQLiteCommand("UPDATE Links SET ItemID = @ItemID, Name = @Name, Type = @Type, Link = @Link, LinkItemID = @LinkItemID, OriginalFilename = @OriginalFilename, ListOrder = @ListOrder WHERE LinkID = @LinkID", this.connection)){
				cmd.Parameters.AddWithValue("@LinkID", link.LinkID);
				SetLinkParams(cmd, link, ItemID);
				cmd.Parameters.AddWithValue("@ListOrder", Position);
				cmd.ExecuteNonQuery();
			}
		}

		// Load the links for each of the items
		public void LoadLinks(System.Collections.Generic.Dictionary<long, StdItem2> IdToItemMap){
			StdItem2 Item = null;
			long LastItemID = -1;
			// Load all of the links into the Dictionary
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT LinkID, ItemID, Name, Type, Link, LinkItemID, OriginalFilename FROM Links ORDER BY ItemID, ListOrder", this.connection)){
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						// For each of the links
						while(Reader.Read()){
							// Get the of associated the item
							long ItemID = Reader.GetInt64(Reader.GetOrdinal("ItemID"));
							// If its not the same item as the last time
							if(ItemID != LastItemID){
								// set the current item
								Item = IdToItemMap[ItemID];
								LastItemID = ItemID;
							}
							// Create the link and add it to its item
							LinkItem2 Link = new LinkItem2(Reader);
							Item.Links.Add(Link);
						}
					}finally{
						Reader.Close();
					}
				}
			}
		}

		// Delete a link from the database
		public void DeleteLink(long LinkID){
			// Delte the row in the database
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Links WHERE LinkID = @LinkID", this.connection)){
				cmd.Parameters.AddWithValue("@LinkID", LinkID);
				cmd.ExecuteNonQuery();
			}
		}

		// Delete all the links for an item
		public void DeleteItemLinks(long ItemID){
			// Delte the row in the database
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Links WHERE ItemID = @ItemID", this.connection)){
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Tags

		public void LoadTags(System.Collections.Generic.Dictionary<long, StdItem2> IdToItemMap){
			StdItem2 Item = null;
			long ItemID;
			long LastItemID = -1;
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT ItemTags.ItemID, ItemTags.TagID, Tags.Name FROM ItemTags INNER JOIN Tags ON Tags.TagID = ItemTags.TagID ORDER BY Tags.Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Get the ID of the Item the link belongs to
							ItemID = Reader.GetInt64(0);
							// If the Item is not the same as the last, get the item
							if(ItemID != LastItemID){
								// Throws when the ItemID has no entry in the map.
								Item = IdToItemMap[ItemID];
								LastItemID = ItemID;
							}
							// Create the tag and add it to the item
							ItemTag tag = new ItemTag(Reader.GetInt64(1), Reader.GetString(2));
							Item.Tags.Add(tag);
						}
					}finally{
						Reader.Close();
					}
		}

		public void DeleteItemTags(long ItemID){
			// Delete all the entries in the ItemTags for the ItemID
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM ItemTags WHERE ItemID = @ItemID", this.connection)){
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				cmd.ExecuteNonQuery();
			}
		}

		/**
		Get a list of all item tags in the database
		*/
		public System.Collections.Generic.List<ItemTag> GetAllTags(){
			System.Collections.Generic.List<ItemTag> List = new System.Collections.Generic.List<ItemTag>();
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT TagID, Name FROM Tags ORDER BY Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Create the tag add it to the list
							List.Add(new ItemTag(Reader.GetInt64(0), Reader.GetString(1)));
						}
					}finally{
						Reader.Close();
					}
			return List;
		}

		/**
		Get a list tags that are not currently associated with any tasks
		*/
		public System.Collections.Generic.List<ItemTag> GetUnusedTags(){
			System.Collections.Generic.List<ItemTag> Tags = new System.Collections.Generic.List<ItemTag>();
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT TagID, Name FROM Tags WHERE NOT EXISTS (SELECT TagID FROM ItemTags WHERE ItemTags.TagID = Tags.TagID) ORDER BY Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Create the tag add it to the list
							Tags.Add(new ItemTag(Reader.GetInt64(0), Reader.GetString(1)));
						}
					}finally{
						Reader.Close();
					}
			return Tags;
		}

		/**
		Get a list of all item categories in the database
		*/
		public System.Collections.Generic.List<ItemCategory> GetCategories(){
			System.Collections.Generic.List<ItemCategory> Categories = new System.Collections.Generic.List<ItemCategory>();
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT CategoryID, Name FROM Categories ORDER BY Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Create the tag add it to the list
							Categories.Add(new ItemCategory(Reader.GetInt64(0), Reader.GetString(1)));
						}
					}finally{
						Reader.Close();
					}
			return Categories;
		}

		/**
		Get a list categories that are not currently associated with any tasks
		*/
		public System.Collections.Generic.List<ItemCategory> GetUnusedCategories(){
			System.Collections.Generic.List<ItemCategory> Categories = new System.Collections.Generic.List<ItemCategory>();
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Categories WHERE NOT EXISTS (SELECT CategoryID FROM Items WHERE Items.CategoryID = Categories.CategoryID) ORDER BY Categories.Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Create the tag add it to the list
							Categories.Add(new ItemCategory(Reader.GetInt64(Reader.GetOrdinal("CategoryID")), Reader.GetString(Reader.GetOrdinal("Name"))));
						}
					}finally{
						Reader.Close();
					}
			return Categories;
		}

		/// <summary>
		/// Fills in tag.TagID on the object passed in, either the existing ID for the same name or
		/// the new row's ID. Lookup and insert run outside any transaction.
		/// </summary>
		public void AddTag(ItemTag tag){
			// Check if the tag exists
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT TagID FROM Tags WHERE Name = @Name", this.connection)){
				cmd.Parameters.AddWithValue("@Name", tag.Name);
				object tagid = cmd.ExecuteScalar();
				if(tagid != null && !Convert.IsDBNull(tagid)){
					tag.TagID = (long)tagid;
					return;
				}
			}
			// Add the record to the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Tags (Name) VALUES (@Name)", this.connection)){
				cmd.Parameters.AddWithValue("@Name", tag.Name);
				cmd.ExecuteNonQuery();
			}
			// Get the ID of the new entry
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
				object TagId = cmd.ExecuteScalar();
				if(Convert.IsDBNull(TagId))
					return;
				else
					tag.TagID = (long)TagId;
			}
		}

		public void SetItemTags(long ItemID, System.Collections.Generic.List<ItemTag> tags){
			using(SQLiteTransaction tran = this.BeginTransaction()){
				this.SetItemTags(ItemID, tags, tran);
				tran.Commit();
			}
		}

		/// <summary>
		/// Replaces the item's whole tag set: all its rows are deleted, then one row per tag is
		/// inserted. An empty list leaves no tags, and a duplicate TagID in the list inserts the
		/// pair twice.
		/// </summary>
		public void SetItemTags(long ItemID, System.Collections.Generic.List<ItemTag> tags, SQLiteTransaction tran){
			// Delete the current entries for this item in the DB
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM ItemTags WHERE ItemID = @ItemID", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				cmd.ExecuteNonQuery();
			}
			// Insert the records for the tags into the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO ItemTags (ItemID, TagID) VALUES (@ItemID, @TagID)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				// One command with a typed parameter is reused for every tag; only its value
				// changes each time round.
				cmd.Parameters.Add("@TagID", DbType.Int64);
				foreach(ItemTag tag in tags){
					cmd.Parameters["@TagID"].Value = tag.TagID;
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void DeleteTag(long TagID){
			// Delete the Tag from the database
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Tags WHERE TagID = @TagID", this.connection)){
				cmd.Parameters.AddWithValue("@TagID", TagID);
				cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region Saved Searches

		// Add a search text if it doesn't already exist
		public long AddSearchText(string text, int ItemType, out bool Added){
			// Check if the name already exists in the table
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT SearchID FROM SavedSearch WHERE SearchText = @SearchText AND ItemType = @ItemType", this.connection)){
				cmd.Parameters.AddWithValue("@SearchText", text);
				cmd.Parameters.AddWithValue("@ItemType", ItemType);
				object SearchId = cmd.ExecuteScalar();
				if(SearchId != null && !Convert.IsDBNull(SearchId)){
					Added = false;
					return (long)SearchId;
				}
			}
			// Add the record to the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO SavedSearch (SearchText, ItemType) VALUES (@SearchText, @ItemType)", this.connection)){
				cmd.Parameters.AddWithValue("@SearchText", text);
				cmd.Parameters.AddWithValue("@ItemType", ItemType);
				cmd.ExecuteNonQuery();
			}
			Added = true;
			// Get the ID of the new entry
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
				object SearchId = cmd.ExecuteScalar();
				if(Convert.IsDBNull(SearchId))
					return -1;
				return (long)SearchId;
			}
		}

		public void ClearSearchTexts(int ItemType){
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM SavedSearch WHERE ItemType = @ItemType", this.connection)){
				cmd.Parameters.AddWithValue("@ItemType", ItemType);
				cmd.ExecuteNonQuery();
			}
		}

		public System.Collections.Generic.List<string> GetSearchTexts(int ItemType){
			System.Collections.Generic.List<string> List;
			List = new System.Collections.Generic.List<string>();
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT SearchID, SearchText FROM SavedSearch WHERE ItemType = @ItemType ORDER BY SearchText", this.connection)){
				cmd.Parameters.AddWithValue("@ItemType", ItemType);
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						while(Reader.Read())
							List.Add(Reader.GetString(1));
					}finally{
						Reader.Close();
					}
				}
			}
			return List;
		}

		// Check if the item has all of the tags
		public bool IsItemHasAllTags(long ItemID, System.Collections.Generic.List<ItemTag> Tags){
			StringBuilder TagIDs = new StringBuilder();
			foreach(ItemTag tag in Tags){
				TagIDs.Append(tag.TagID.ToString(CultureInfo.InvariantCulture.NumberFormat));
				TagIDs.Append(",");
			}
			if(TagIDs.Length == 0)
				return false;
			TagIDs.Remove(TagIDs.Length-1,1);   // Remove the last comma
			// The IDs are written into the SQL text as invariant-culture integers, since an IN
			// list cannot be one parameter; TagID is a long, so only digits and a possible minus
			// sign reach the text.
			using(SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT COUNT(DISTINCT TagID) FROM ItemTags WHERE ItemID = @ItemID AND TagID IN ({0})", TagIDs.ToString()), this.connection)){
				cmd.Parameters.AddWithValue("@ItemID", ItemID);
				// The item has all the tags when as many of them match as were asked for.
				object Res = cmd.ExecuteScalar();
				if(Res == null || Convert.IsDBNull(Res))
					return false;
				return Convert.ToInt32(Res) == Tags.Count;
			}
		}

		#endregion

		#region Templates

		/// <summary>
		/// TemplateItem is passed to SetItemParams, so it is used as a StdItem2 for the shared
		/// fields.
		/// </summary>
		public void AddTemplate(TemplateItem item){
			// Create a transaction
			using(SQLiteTransaction tran = this.BeginTransaction()){
				// Update the item details
				using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO ItemTemplates (TemplateName, NoteType, Name, Priority, Icon, Colour, Bold, Italic, ShowIcon, StatusType, AutoUpdate, Progress, TaskDate, TaskDuration, DurationType, Note, CategoryID) VALUES (@TemplateName, @NoteType, @Name, @Priority, @Icon, @Colour, @Bold, @Italic, @ShowIcon, @StatusType, @AutoUpdate, @Progress, @TaskDate, @TaskDuration, @DurationType, @Note, @CategoryID)", this.connection)){
					cmd.Transaction = tran;
					cmd.Parameters.AddWithValue("@TemplateName", item.TemplateName);
					cmd.Parameters.AddWithValue("@NoteType", (int)item.NoteType);
					SetItemParams(cmd, item);
					cmd.ExecuteNonQuery();
				}
				using(SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", this.connection)){
					cmd.Transaction = tran;
					object Id = cmd.ExecuteScalar();
					// As in AddItem, the -1 is overwritten by the next line.
					if(Convert.IsDBNull(Id))
						item.TemplateID = -1;
					item.TemplateID = Convert.ToInt64(Id);
				}

				// TemplateID is set above before the tags are written, so the tag rows get the new
				// template's ID inside the same transaction.
				SetTemplateTags(item.TemplateID, item.Tags, tran);

				// Commit the transaction
				tran.Commit();
			}
		}

		// Set the associated tags for an item
		public void SetTemplateTags(long TemplateID, System.Collections.Generic.List<ItemTag> tags, SQLiteTransaction tran){
			// Delete the current entries for this item in the DB
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM TemplateTags WHERE TemplateID = @TemplateID", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@TemplateID", TemplateID);
				cmd.ExecuteNonQuery();
			}
			// Insert the records for the tags into the database
			using(SQLiteCommand cmd = new SQLiteCommand("INSERT INTO TemplateTags (TemplateID, TagID) VALUES (@TemplateID, @TagID)", this.connection)){
				cmd.Transaction = tran;
				cmd.Parameters.AddWithValue("@TemplateID", TemplateID);
				cmd.Parameters.Add("@TagID", DbType.Int64);
				foreach(ItemTag tag in tags){
					cmd.Parameters["@TagID"].Value = tag.TagID;
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void DeleteTemplate(long TemplateID){
			// Delete the Template from the database
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM ItemTemplates WHERE TemplateID = @TemplateID", this.connection)){
				cmd.Parameters.AddWithValue("@TemplateID", TemplateID);
				cmd.ExecuteNonQuery();
			}
		}

		public System.Collections.Generic.List<TemplateItem> GetTemplates(System.Collections.Generic.Dictionary<long, TemplateItem> IdToItemMap){
			System.Collections.Generic.List<TemplateItem> List;
			List = new System.Collections.Generic.List<TemplateItem>();
			// Get all the templates
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT ItemTemplates.TemplateID AS TemplateID, ItemTemplates.TemplateName AS TemplateName, ItemTemplates.NoteType AS NoteType, ItemTemplates.Name AS Name, ItemTemplates.Priority AS Priority, ItemTemplates.Icon AS Icon, ItemTemplates.Colour AS Colour, ItemTemplates.Bold AS Bold, ItemTemplates.Italic AS Italic, ItemTemplates.ShowIcon AS ShowIcon, ItemTemplates.StatusType AS StatusType, ItemTemplates.AutoUpdate AS AutoUpdate, ItemTemplates.Progress AS Progress, ItemTemplates.TaskDate AS TaskDate, ItemTemplates.TaskDuration AS TaskDuration, ItemTemplates.DurationType AS DurationType, ItemTemplates.Note AS Note, ItemTemplates.CategoryID AS CategoryID, Categories.Name AS CategoryName FROM ItemTemplates LEFT JOIN Categories ON ItemTemplates.CategoryID = Categories.CategoryID ORDER BY TemplateName", this.connection)){
				using(SQLiteDataReader Reader = cmd.ExecuteReader()){
					try{
						while(Reader.Read()){
							// Create the template
							TemplateItem item = new TemplateItem(Reader);
							// Add throws ArgumentException on a duplicate TemplateID, so the map
							// passed in must not already hold these templates.
							IdToItemMap.Add(item.TemplateID, item);
							List.Add(item);
						}
					}finally{
						Reader.Close();
					}
				}
			}
			return List;
		}

		public void LoadTemplateTags(System.Collections.Generic.Dictionary<long, TemplateItem> IdToItemMap){
			TemplateItem item = null;
			long ItemID;
			long LastItemID = -1;
			// Load all the item tag links
			using(SQLiteCommand cmd = new SQLiteCommand("SELECT TemplateTags.TemplateID, TemplateTags.TagID, Tags.Name FROM TemplateTags INNER JOIN Tags ON Tags.TagID = TemplateTags.TagID ORDER BY Tags.Name", this.connection))
				using(SQLiteDataReader Reader = cmd.ExecuteReader())
					try{
						// For each of the links
						while(Reader.Read()){
							// Get the ID of the Item the link belongs to
							ItemID = Reader.GetInt64(0);
							// If the Item is not the same as the last, get the item
							if(ItemID != LastItemID){
								// Throws when a TemplateTags row points at a template GetTemplates
								// did not load; GetTemplates must fill the map first.
								item = IdToItemMap[ItemID];
								LastItemID = ItemID;
							}
							// Create the tag and add it to the item
							ItemTag tag = new ItemTag(Reader.GetInt64(1), Reader.GetString(2));
							item.Tags.Add(tag);
						}
					}finally{
						Reader.Close();
					}
		}

		public void DeleteTemplateTags(long TemplateID){
			// Delete all the entries in the TemplateTags for the TemplateID
			using(SQLiteCommand cmd = new SQLiteCommand("DELETE FROM TemplateTags WHERE TemplateID = @TemplateID", this.connection)){
				cmd.Parameters.AddWithValue("@TemplateID", TemplateID);
				cmd.ExecuteNonQuery();
			}
		}

		public void UpdateTemplate(TemplateItem item){
			// Create a transaction
			using(SQLiteTransaction tran = this.BeginTransaction()){
				// Update the template details
				using(SQLiteCommand cmd = new SQLiteCommand("UPDATE ItemTemplates SET TemplateName = @TemplateName, NoteType = @NoteType, Name = @Name, Priority = @Priority, Icon = @Icon, Colour = @Colour, Bold = @Bold, Italic = @Italic, ShowIcon = @ShowIcon, StatusType = @StatusType, AutoUpdate = @AutoUpdate, Progress = @Progress, TaskDate = @TaskDate, TaskDuration = @TaskDuration, DurationType = @DurationType, Note = @Note, CategoryID = @CategoryID WHERE TemplateID = @TemplateID", this.connection)){
					cmd.Transaction = tran;
					// Parameter order does not matter since they are bound by name; the
					// @CreatedTime added here is not named in the UPDATE.
					SetItemParams(cmd, item);
					cmd.Parameters.AddWithValue("@TemplateID", item.TemplateID);
					cmd.Parameters.AddWithValue("@TemplateName", item.TemplateName);
					cmd.Parameters.AddWithValue("@NoteType", (int)item.NoteType);
					cmd.ExecuteNonQuery();
				}

				// Set the template tags
				this.SetTemplateTags(item.TemplateID, item.Tags, tran);

				// Commit the transaction
				tran.Commit();
			}
		}

		#endregion
	}
}
