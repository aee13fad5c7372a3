/*
 * Converts files from .tnx to .tndx and back through the built program and checks that fields
 * survive both ways, including item links whose old IDs do not follow the order items are copied
 * in.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TreNotes.Tests
{
	public class ConversionTests
	{
		[Fact]
		public void RoundTripKeepsShowNoteAutoStatusCompletionTimeAndPhoneLinks()
		{
			string tndx = Helpers.MakeNewFile(Helpers.NewFolder());
			string tnx = Path.ChangeExtension(tndx, ".tnx");
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				Assert.True(file.ShowNote);
				Assert.True(file.Root[0].AutoUpdate);
				Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), file.Root[1].CompletedTime);
			}
			// Removes the .tnx left by MakeNewFile so the file loaded next comes from this run.
			File.Delete(tnx);
			Helpers.Run(null, tndx);

			DataFile old = new DataFile(tnx);
			Assert.Equal(DataFile.LoadResult.Success, old.Load());
			Assert.True(old.ShowNote);
			StdItem a = (StdItem)old.Root.GetChildren().First();
			StdItem c = (StdItem)old.Root.GetChildren().Last();
			Assert.True(a.AutoStatus);
			Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), c.CompletedTime);
			// The phone link comes back with its ph: prefix, though the .tndx holds it without
			// one.
			Assert.Equal(LinkType.Phone, a.Links[2].Type);
			Assert.Equal("ph:5551234", a.Links[2].Link);
		}

		[Fact]
		public void ItemLinksPointAtTheirOwnTargetsWhenOldIDsAreNotInCopyOrder()
		{
			string tnx = Path.Combine(Helpers.NewFolder(), "links.tnx");
			DataFile old = new DataFile(tnx, NoteTypes.PlainText);
			StdItem x = new StdItem(900, "X"), y = new StdItem(900, "Y"), z = new StdItem(900, "Z");
			old.Root.Add(x);
			old.Root.Add(y);
			old.Root.Add(z);
			// the saved selection is numbered first, so Z's old ID is the smallest
			old.Selection = z;
			x.Links.Add(new LinkItem { Name = "ToY", ItemLink = y });
			x.Links.Add(new LinkItem { Name = "ToZ", ItemLink = z });
			y.Links.Add(new LinkItem { Name = "ToX", ItemLink = x });
			Assert.True(old.Save(610));

			Assert.Equal(0, Helpers.Run(null, tnx).ExitCode);
			using (DataFile9 file = new DataFile9())
			{
				file.Open(Path.ChangeExtension(tnx, ".tndx"));
				StdItem2 x2 = file.Root[0], y2 = file.Root[1], z2 = file.Root[2];
				// X's links must hold Y's and Z's new IDs in that order, whatever IDs they had
				// before.
				Assert.Equal(new long?[] { y2.ItemID, z2.ItemID }, x2.Links.Select(l => l.LinkedItemID));
				Assert.Equal(x2.ItemID, y2.Links.Single().LinkedItemID);
			}
		}
	}
}
