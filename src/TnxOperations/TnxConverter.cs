using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using DordeLin.Utilities;


namespace TreNotes.TnxOperations
{
	/// <summary>
	/// Converts between the old DataFile format and DataFile9, carrying settings, items,
	/// categories, reminders and links in both directions.
	/// </summary>
	class TnxConverter
	{
		public enum ConvertResult
		{
			Success,
			Failed,
			VersionNotSupported,
			NoteConversionRequired,
			FileNotFound,
			AuthenticationFailed,
			Version5NotSupported,
			SameType,
			InkCtrlNotAvailable
		}

		public string VersionString { get; set; }

		public event CheckPasswordEventHandler CheckPassword;


		/// <summary>
		/// Filename is left null on every failure and is set to the .tndx path only once loading
		/// and note conversion have succeeded.
		/// </summary>
		public ConvertResult ConvertToVersion9(string TnxFilename, IntPtr WinHandle, NoteTypes ToNoteType, out string Filename)
        {
            Filename = null;

            // load version 8 file
            DataFile DataTnx = new DataFile(TnxFilename);
			EncryptedStore Password = null;
			// The handler passes the password check on to this converter's CheckPassword
			// subscribers, so an event must be attached before Load is called. It keeps the
			// password store they return for the new file.
			DataTnx.CheckPassword += delegate(object sender, CheckPasswordEventArgs e)
			{
				e.IsVersion8 = true;
				CheckPassword(this, e);
				Password = e.PasswordStore;
			};

			DataFile.LoadResult ret = DataTnx.Load();
			if (ret != DataFile.LoadResult.Success)
			{
				// LoadResult values not listed here fall through and the conversion carries on.
				switch (ret)
				{
					case DataFile.LoadResult.AuthenticationFailed:
						return ConvertResult.AuthenticationFailed;
					case DataFile.LoadResult.Failed:
						return ConvertResult.Failed;
					case DataFile.LoadResult.VersionNotSupported:
					case DataFile.LoadResult.Version5NotSupported:
						return ConvertResult.VersionNotSupported;
					case DataFile.LoadResult.NoteConversionRequired:
						return ConvertResult.InkCtrlNotAvailable;
					case DataFile.LoadResult.FileNotFound:
						return ConvertResult.FileNotFound;
				}
			}
			VersionString = DataTnx.GetVersion();
			ConvertNoteStatus retConvert = DataTnx.ConvertNotes(WinHandle, ToNoteType);
			// SameType means the notes already have the requested type and is treated as success.
			if ((retConvert != ConvertNoteStatus.Success) && (retConvert != ConvertNoteStatus.SameType))
			{
				switch (retConvert)
				{
					case ConvertNoteStatus.Failed:
						return ConvertResult.Failed;
					case ConvertNoteStatus.InkCtrlNotAvailable:
						return ConvertResult.InkCtrlNotAvailable;
				}
			}

			Filename = Path.ChangeExtension(TnxFilename, ".tndx");
			DataFile9 FileNew = new DataFile9();
			FileNew.CreateNewFile();
			if (DataTnx.Password != null)
			{
				// The new file takes the store captured in the password callback, not
				// DataTnx.Password itself.
				FileNew.Password2 = Password;
			}

			// convert options
			FileNew.ShowDueDate = DataTnx.ShowDueDate;
			FileNew.HideCompleted = DataTnx.HideCompleted;
			FileNew.ShowNote = DataTnx.ShowNote;
			FileNew.ShowStatistics = DataTnx.ShowStatistics;
			FileNew.ShowPriority = DataTnx.ShowPriority;
			FileNew.NoteType = ToNoteType;
			FileNew.HideNoStatus = DataTnx.HideNoStatus;
			FileNew.HideCheckBox = DataTnx.HideCheckBox;
			FileNew.HideProgressBar = DataTnx.HideProgressBar;
			FileNew.OtherChildrenSort = DataTnx.OtherSort;
			FileNew.OtherSortAscending = DataTnx.OtherSortAscending;
			FileNew.Root.Name = DataTnx.Root.Name;
			FileNew.Root.ChildrenSort = DataTnx.Root.ChildrenSort;
			FileNew.Root.SortAscending = DataTnx.Root.SortAscending;
            FileNew.Modified = true;

            // go through old Tnx file items and copy to new item list
            OldNewItemMap = new Dictionary<int, long>();
            ItemsToFix = new List<StdItem2>();
            ForwardLinks = new HashSet<LinkItem2>();
			// The maps are fields so the recursive CopyBranch can share them, and they are reset
			// on each conversion.
			CopyBranch(DataTnx, FileNew, DataTnx.Root, FileNew.Root);

			// Note: Links to internal items will not work after conversion so to fix up then we 
			//		instantiate data to map older item IDs to newer item IDs for link items
			foreach (var item in ItemsToFix)
			{
				// ToArray takes a snapshot so links can be removed from item.Links inside the
				// loop. Only the forward links still holding old IDs are taken, each once, since
				// Remove answers true only the first time.
				var LinksToFix = item.Links.Where(link => ForwardLinks.Remove(link)).ToArray();
				foreach (var linkItem in LinksToFix)
				{
					if (OldNewItemMap.ContainsKey((int)linkItem.LinkedItemID.Value))	// fix to be id of new item
					{
						linkItem.LinkedItemID = OldNewItemMap[(int)linkItem.LinkedItemID.Value];
						FileNew.UpdateLink(item.ItemID, linkItem);
					}
					else  // delete since link is now invalid
					{
						item.Links.Remove(linkItem);
						// The deletion goes through FileNew as well as the in-memory list so the
						// stored link is removed too.
						FileNew.DeleteLink(linkItem.LinkID);	// need to record action
					}
				}
			}

            FileNew.SaveAs(Filename);
            FileNew.Close();    // unlocks the file too
            return ConvertResult.Success;
        }

        Dictionary<int, long> OldNewItemMap;
        List<StdItem2> ItemsToFix;
        HashSet<LinkItem2> ForwardLinks;

        /// <summary>
        /// Copies the children of ParentTnx depth first under ParentNew, filling OldNewItemMap as it
        /// goes.
        /// </summary>
        private void CopyBranch(DataFile TnxData, DataFile9 FileNew, BasicItem ParentTnx, IItem ParentNew)
        {
            // iterate through the child items
            foreach (StdItem Item in ParentTnx.GetChildren())
            {
                StdItem2 Item2 = new StdItem2();
                Item2.Name = Item.Name;
                Item2.IconIndex = Item.IconIndex;
                Item2.ChildrenSort = Item.ChildrenSort;
                Item2.SortAscending = Item.SortAscending;
                Item2.Expanded = Item.Expanded;
                // conversion 
                if (Item.DueDate == DateTime.MinValue)
                    Item2.TaskDate = null;
                else
                    Item2.TaskDate = Item.DueDate;
                Item2.TaskDuration = Item.TaskTime;
                if (Item.TaskTime == null)
                    Item2.DurationType = null;
                else
                    Item2.DurationType = Item.TimeType;
                Item2.TextColour = Item.Colour;
                Item2.Progress = Item.Progress;
                // A fully complete item keeps its completion time; one with none stored (files
                // before 8.1) gets the conversion time.
                if (Item2.Progress == 100)
                    Item2.CompletedTime = (Item.CompletedTime == DateTime.MinValue) ? DateTime.Now : Item.CompletedTime;
                Item2.StatusType = Item.StatusType;
                Item2.ShowIcon = Item.ShowIcon;
                Item2.AutoUpdate = Item.AutoStatus;
                Item2.Italic = Item.Italic;
                Item2.Bold = Item.Bold;

                if (Item.Category != null)
                    Item2.Category = FileNew.AddCategory(Item.Category, null);  // old-style categories don't have colours

                Item2.Priority = Item.Priority;
                if (Item.ReminderTime == DateTime.MinValue)
                    Item2.ReminderDate = null;
                else
                    Item2.ReminderDate = Item.ReminderTime;

				Item2.Note = Item.Note;
                Item2.CreatedTime = Item.CreatedTime;

                // add item to the end
                FileNew.AddItem(Item2);
                ParentNew.Add(Item2);

                // create mapping between old and new item id's
                OldNewItemMap[Item.FileID] = Item2.ItemID;

                // convert links
                int LinkSequence = 0;
                foreach (LinkItem Link in Item.Links)
                {
                    LinkItem2 Link2;
                    switch (Link.Type)
                    {
                        case LinkType.Phone:
                            // remove ph: prefix
                            Link2 = new LinkItem2(LinkType.Phone, Link.Link.Substring(3));
                            // name must be unique so if missing make it the link
                            if (Link.Name == null)
                                Link2.Name = Link2.Link;
                            else
                                Link2.Name = Link.Name;
                            break;
                        case LinkType.Item:
                            Link2 = new LinkItem2();
                            Link2.Type = LinkType.Item;
                            // items not yet copied are fixed up afterwards
                            if (OldNewItemMap.ContainsKey(Link.ItemLink.FileID))
                                Link2.LinkedItemID = OldNewItemMap[Link.ItemLink.FileID];
                            else
                            {
                                Link2.LinkedItemID = Link.ItemLink.FileID;
                                ItemsToFix.Add(Item2);
                                ForwardLinks.Add(Link2);
                            }
                            Link2.Name = Link.ItemLink.Name;
                            break;
                        default:
                            Link2 = new LinkItem2(Link.Type, Link.Link);
                            // name must be unique so if missing make it the link
                            if (Link.Name == null)
                                Link2.Name = Link2.Link;
                            else
                                Link2.Name = Link.Name;
                            break;
                    }

                    // LinkSequence keeps each item's links in their original order, starting at 0.
                    FileNew.AddLink(Item2.ItemID, Link2, LinkSequence++);
                    Item2.Links.Add(Link2);
                }

                // visit child items
                if (Item.GetChildren().Count() > 0)
                    CopyBranch(TnxData, FileNew, Item, Item2);
            }
        }

		/// <summary>
		/// The old format supports only plain text and RTF, so Textile notes become plain text. Any
		/// other note type keeps the plain-text default.
		/// </summary>
		public void ConvertToVersion81(DataFile9 file, string Filename81)
		{
			// create version 8 file
			NoteTypes FileVer81NoteType = NoteTypes.PlainText;
			switch (file.NoteType)
			{
				case NoteTypes.PlainText:
				case NoteTypes.TextileFormat:
					FileVer81NoteType = NoteTypes.PlainText;
					break;
				case NoteTypes.RichTextFormat:
					FileVer81NoteType = file.NoteType;
					break;
			}
			DataFile FileVer81 = new DataFile(Filename81, FileVer81NoteType);
			if (file.Password != null)
				FileVer81.Password = file.Password;
			// The old format stores a password hash, and a recoverable password takes precedence
			// over the stored Password value.
			if (file.GetPassword() != null)
				FileVer81.Password = DataFile.GetPasswordHash(file.GetPassword());

			// convert options
			FileVer81.OtherSort = file.OtherChildrenSort;
			FileVer81.OtherSortAscending = file.OtherSortAscending;
			FileVer81.ShowDueDate = file.ShowDueDate;
			FileVer81.HideCompleted = file.HideCompleted;
			FileVer81.ShowNote = file.ShowNote;
			FileVer81.ShowStatistics = file.ShowStatistics;
			FileVer81.ShowPriority = file.ShowPriority;
			FileVer81.HideNoStatus = file.HideNoStatus;
			FileVer81.HideCheckBox = file.HideCheckBox;
			FileVer81.HideProgressBar = file.HideProgressBar;
			FileVer81.Root.Name = file.Root.Name;			
			FileVer81.Root.ChildrenSort = file.Root.ChildrenSort;
			FileVer81.Root.SortAscending = file.Root.SortAscending;
			
			// go through old Tnx file items and copy to new item list
			LinksToFix = new Dictionary<LinkItem, long>();
			NewOldItemMap = new Dictionary<long, StdItem>();
			CopyBranchTo81(FileVer81, file, FileVer81.Root, file.Root);
			foreach(KeyValuePair<LinkItem, long> linkEntry in LinksToFix)
			{
				// Every new-format item ID was added to NewOldItemMap during the copy. A link to
				// an ID that was never copied throws here.
				linkEntry.Key.ItemLink = NewOldItemMap[linkEntry.Value];
			}

			// The file is written as version 610.
			FileVer81.Save(DataFile.DataVersion);
		}

		Dictionary<LinkItem, long> LinksToFix;
		Dictionary<long, StdItem> NewOldItemMap;


		private void CopyBranchTo81(DataFile file81, DataFile9 file, BasicItem Parent81, IItem Parent9)
		{
			// iterate through the child items
			foreach (var Item in Parent9)
			{
				// limit icons - applicable since data files could have been set up by user externally
				short IconNo = (short)Item.IconIndex;
				// Icon indexes above 1052 are out of range for the old format and are replaced
				// with the default icon.
				if (IconNo > 1052)
					IconNo = BasicItem.DefaultIcon;
				StdItem Item81 = new StdItem(IconNo, Item.Name);
				NewOldItemMap.Add(Item.ItemID, Item81);

				Item81.Expanded = Item.Expanded;
				Item81.ChildrenSort = Item.ChildrenSort;
				Item81.SortAscending = Item.SortAscending;
				Item81.Category = (Item.Category == null) ? null : Item.Category.Name;
				Item81.TaskTime = Item.TaskDuration;
				Item81.TimeType = (short)(Item.DurationType ?? 0);
				Item81.Colour = Item.TextColour;
				Item81.CreatedTime = Item.CreatedTime;
				Item81.DueDate = Item.TaskDate ?? DateTime.MinValue;
				Item81.Progress = (short)Item.Progress;
				Item81.CompletedTime = Item.CompletedTime ?? DateTime.MinValue;
				Item81.AutoStatus = Item.AutoUpdate;
				Item81.StatusType = Item.StatusType;
				Item81.Priority = (short)Item.Priority;
				Item81.ShowIcon = Item.ShowIcon;
				Item81.Italic = Item.Italic;
				Item81.Bold = Item.Bold;
				Item81.ReminderTime = Item.ReminderDate ?? DateTime.MinValue;
				
				foreach(LinkItem2 Link in Item.Links)
				{
					LinkItem Link81 = new LinkItem();

					Link81.Name = Link.Name;
					Link81.Type = Link.Type;
					if (Link81.Type == LinkType.Item)
					{
						LinksToFix.Add(Link81, Link.LinkedItemID.Value);
					}
					else
						// the old format keeps the phone prefix that CopyBranch removes
						Link81.Link = (Link.Type == LinkType.Phone) ? "ph:" + Link.Link : Link.Link;
					
					Item81.Links.Add(Link81);
				}

				Item81.Note = Item.Note;

				// add item to the end
				Parent81.Add(Item81);
				if (Item.Count > 0)
					CopyBranchTo81(file81, file, Item81, Item);
			}
		}
	}
}
