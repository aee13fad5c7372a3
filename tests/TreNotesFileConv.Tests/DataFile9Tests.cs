/*
 * Exercises DataFile9 editing on a converted file: items, links, tags, categories and search texts
 * are changed, written with SaveAs or Save, and checked after reopening, and the tag calls are
 * checked to leave links alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TreNotes.Tests
{
	public class DataFile9Tests
	{
		[Fact]
		public void ItemsLinksTagsCategoriesAndSearchesSurviveSaveAsAndReopen()
		{
			string tndx = Helpers.MakeNewFile(Helpers.NewFolder());
			string copy = Path.Combine(Path.GetDirectoryName(tndx), "copy.tndx");
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				StdItem2 c = file.Root[1];
				c.ChildrenSort = SortType.DueDate;
				file.UpdateItem(c);
				ItemCategory home = file.AddCategory("Home", System.Drawing.Color.Red);
				ItemTag tag = new ItemTag("urgent");
				file.AddTag(tag);
				file.AddItem(1, c, new StdItem2 { Name = "Undated" });
				StdItem2 dated = new StdItem2 { Name = "Dated", TaskDate = new DateTime(2026, 1, 1), Category = home };
				dated.Tags.Add(tag);
				file.AddItem(1, c, dated);
				// With DueDate sort the dated item is expected before the undated one, though it
				// was added after it.
				Assert.Equal(new[] { "Dated", "Undated" }, c.Select(i => i.Name));
				dated.Name = "Dated item";
				file.UpdateItem(dated);
				file.AddLink(dated.ItemID, new LinkItem2("http://example.org/") { Name = "Org" }, 0);
				file.AddSearchText("find me", DataFile9.SearchText);
				StdItem2 a = file.Root[0];
				// The item is taken out of the tree and then deleted from the file, leaving C as
				// the only top item.
				file.Root.Remove(a);
				file.DeleteItem(a);
				file.SaveAs(copy);
			}
			using (DataFile9 file = new DataFile9())
			{
				file.Open(copy);
				StdItem2 c = file.Root.Single();
				Assert.Equal(new[] { "Dated item", "Undated" }, c.Select(i => i.Name));
				StdItem2 dated = c[0];
				Assert.Equal("Home", dated.Category.Name);
				Assert.Equal("urgent", dated.Tags.Single().Name);
				Assert.Equal("http://example.org/", dated.Links.Single().Link);
				Assert.Equal(new[] { "find me" }, file.GetSearchTexts(DataFile9.SearchText));
				Assert.Equal(new[] { "Home", "Work" }, file.GetCategories().Select(x => x.Name));
				// Work came from item A, which was deleted, so it is the only category no item
				// uses.
				Assert.Equal("Work", file.GetUnusedCategories().Single().Name);
				// Deleting the category and tag is expected to clear them from the item too, as
				// the checks after reopening show.
				file.DeleteCategory(dated.Category.CategoryID);
				file.DeleteTag(dated.Tags[0].TagID);
				file.Save();
			}
			using (DataFile9 file = new DataFile9())
			{
				file.Open(copy);
				Assert.Null(file.Root[0][0].Category);
				Assert.Empty(file.Root[0][0].Tags);
				Assert.Empty(file.GetAllTags());
			}
		}

		[Fact]
		public void TagCallsMatchAllTagsAndDeleteOnlyTags()
		{
			string tndx = Helpers.MakeNewFile(Helpers.NewFolder());
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				StdItem2 a = file.Root[0];
				ItemTag one = new ItemTag("one"), two = new ItemTag("two"), three = new ItemTag("three");
				foreach (ItemTag tag in new[] { one, two, three })
					file.AddTag(tag);
				a.Tags.AddRange(new[] { one, two });
				// The tags are written through UpdateItem before IsItemHasAllTags is asked.
				file.UpdateItem(a);
				Assert.True(file.IsItemHasAllTags(a.ItemID, new List<ItemTag> { one, two }));
				Assert.False(file.IsItemHasAllTags(a.ItemID, new List<ItemTag> { one, three }));

				// Only the item's tag links go; the five links from MakeOldFile are still there
				// after reopening.
				file.DeleteItemTags(a.ItemID);
				Assert.False(file.IsItemHasAllTags(a.ItemID, new List<ItemTag> { one }));
				file.Save();
			}
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				Assert.Equal(5, file.Root[0].Links.Count);
			}
		}
	}
}
