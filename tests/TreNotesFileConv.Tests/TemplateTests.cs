/*
 * Covers item templates two ways: a .ttp template file saved, loaded and applied to an item, and
 * templates kept in a converted file's database through DataAccess, added, read back with their
 * tags, updated and deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TreNotes.TnxOperations;
using Xunit;

namespace TreNotes.Tests
{
	public class TemplateTests
	{
		[Fact]
		public void TemplateFileSavesLoadsAndApplies()
		{
			string ttp = Path.Combine(Helpers.NewFolder(), "TreNotes.ttp");
			ItemTemplates templates = new ItemTemplates();
			templates.Templates.Add(new TplItem { TemplateName = "Call", Name = "Call back", Priority = 2, Note = "Ask about the order" });
			templates.Templates.Add(new TplItem { TemplateName = "Bare", Name = "Bare item", Bold = true });
			templates.Templates.Add(new TplItem { TemplateName = "Wiki", Name = "Wiki item", NoteType = NoteTypes.TextileFormat, Note = "h1. Heading" });
			templates.Save(ttp);

			ItemTemplates loaded = new ItemTemplates();
			loaded.Load(ttp);
			// Templates load in the order they were saved, each with its note and note type.
			Assert.Equal(new[] { "Call", "Bare", "Wiki" }, loaded.Templates.Select(t => t.TemplateName));
			Assert.Equal("Ask about the order", loaded.GetTemplate(0).Note);
			Assert.Equal((NoteTypes.TextileFormat, "h1. Heading"), (loaded.GetTemplate(2).NoteType, loaded.GetTemplate(2).Note));

			StdItem target = new StdItem(900, "Old") { Note = "Kept note" };
			// Bare sets no note, so applying it changes the name and bold but keeps the target's
			// note; Call then overwrites it.
			loaded.GetTemplate(1).ApplyTemplate(target);
			Assert.Equal("Bare item", target.Name);
			Assert.True(target.Bold);
			Assert.Equal("Kept note", target.Note);
			loaded.GetTemplate(0).ApplyTemplate(target);
			Assert.Equal((short)2, target.Priority);
			Assert.Equal("Ask about the order", target.Note);
		}

		[Fact]
		public void DatabaseTemplatesAreAddedReadUpdatedAndDeleted()
		{
			string tndx = Helpers.MakeNewFile(Helpers.NewFolder());
			string db = Path.Combine(Path.GetDirectoryName(tndx), DataFile9.DbFileName);
			// Works on an extracted copy of the database, not on the .tndx itself.
			ZipFileOps2.ExtractFile(tndx, DataFile9.DbFileName, db, null);
			DataAccess access = new DataAccess();
			access.Connect(db);
			try
			{
				ItemTag urgent = new ItemTag("urgent"), later = new ItemTag("later");
				access.AddTag(urgent);
				access.AddTag(later);
				TemplateItem template = new TemplateItem { TemplateName = "Meeting", Name = "Meet", NoteType = NoteTypes.TextileFormat, Note = "Agenda", TaskDate = new DateTime(2026, 2, 3) };
				template.Category = access.AddCategory("Work", null);
				template.Tags.AddRange(new[] { urgent, later });
				access.AddTemplate(template);

				var map = new Dictionary<long, TemplateItem>();
				// GetTemplates is given the map and LoadTemplateTags reads it, so tags are loaded
				// only after the templates.
				TemplateItem read = access.GetTemplates(map).Single();
				access.LoadTemplateTags(map);
				Assert.Equal(("Meeting", "Meet", NoteTypes.TextileFormat, "Agenda"), (read.TemplateName, read.Name, read.NoteType, read.Note));
				Assert.Equal(new DateTime(2026, 2, 3), read.TaskDate);
				Assert.Equal("Work", read.Category.Name);
				// Tags come back as later, urgent though urgent was added first.
				Assert.Equal(new[] { "later", "urgent" }, read.Tags.Select(t => t.Name));

				read.TemplateName = "Standup";
				// RemoveAt(0) drops later, so only urgent is left after the update.
				read.Tags.RemoveAt(0);
				access.UpdateTemplate(read);
				// The map is emptied so it holds only the templates read next.
				map.Clear();
				read = access.GetTemplates(map).Single();
				access.LoadTemplateTags(map);
				Assert.Equal("Standup", read.TemplateName);
				Assert.Equal("urgent", read.Tags.Single().Name);

				access.DeleteTemplate(read.TemplateID);
				Assert.Empty(access.GetTemplates(new Dictionary<long, TemplateItem>()));
			}
			finally
			{
				// Runs even when a check fails, so the connection is always closed.
				access.Close();
			}
		}
	}
}
