/*
 * Runs the built program on files made for each case and checks its exit code, output and the file
 * it writes: a full .tnx to .tndx conversion, passwords, note type conversion, conversion back to
 * 8.1, a stored key that is replaced, and each refusal with its message.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace TreNotes.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void OldFileConvertsToNewFormatWithTreeCategoryNoteAndLinks()
		{
			string tnx = Helpers.MakeOldFile(Helpers.NewFolder());
			var run = Helpers.Run(null, tnx);
			string tndx = Path.ChangeExtension(tnx, ".tndx");
			Assert.Equal(0, run.ExitCode);
			// The converter's version string is printed before the new path.
			Assert.Contains("8.1", run.Output);
			Assert.Contains(tndx, run.Output);

			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				Assert.Equal("My Tree", file.Root.Name);
				Assert.Equal(new[] { "A", "C" }, file.Root.Select(i => i.Name));
				StdItem2 a = file.Root[0], c = file.Root[1];
				Assert.Equal("B", a.Single().Name);
				Assert.Equal(50, a[0].Progress);
				Assert.Equal("2", a[0].TaskDuration);
				Assert.True(a[0].Italic);
				// B's colour is compared as the ARGB value it was given in MakeOldFile.
				Assert.Equal(unchecked((int)0xFF0000FF), a[0].TextColour.ToArgb());
				Assert.Equal("Work", a.Category.Name);
				Assert.Equal("Note of A", a.Note);
				Assert.Equal(3, a.Priority);
				Assert.True(a.Bold);
				// The first StdItem constructor argument comes back as the icon index.
				Assert.Equal(900, a.IconIndex);
				Assert.Equal(new DateTime(2026, 5, 1, 9, 30, 0), a.TaskDate);
				Assert.Equal(new[] { LinkType.URL, LinkType.Email, LinkType.Phone, LinkType.File, LinkType.Item }, a.Links.Select(l => l.Type).ToArray());
				// The phone link loses its ph: prefix; the other links keep their text.
				Assert.Equal(new[] { "http://example.com/", "mailto:me@example.com", "5551234", "/home/me/doc.txt" }, a.Links.Take(4).Select(l => l.Link));
				// The forward link from A to C now holds C's new ID.
				Assert.Equal(c.ItemID, a.Links[4].LinkedItemID);
			}

			// a 7.0 file (version 551) holds no time type
			string tnx70 = Path.Combine(Helpers.NewFolder(), "notes70.tnx");
			DataFile old = new DataFile(tnx70, NoteTypes.PlainText);
			old.Root.Add(new StdItem(900, "A") { TaskTime = "3", Category = "Work" });
			Assert.True(old.Save(551));
			Assert.Equal(0, Helpers.Run(null, tnx70).ExitCode);
			using (DataFile9 file = new DataFile9())
			{
				file.Open(Path.ChangeExtension(tnx70, ".tndx"));
				Assert.Equal(("A", "3", "Work"), (file.Root.Single().Name, file.Root[0].TaskDuration, file.Root[0].Category.Name));
			}
		}

		[Fact]
		public void PasswordProtectedOldFileNeedsItsPasswordAndGivesAnEncryptedFile()
		{
			string tnx = Helpers.MakeOldFile(Helpers.NewFolder(), "secret");
			// A wrong answer to the password prompt fails and leaves no .tndx behind.
			Assert.Contains("AuthenticationFailed", Helpers.Run("wrong\n", tnx).Output);
			Assert.False(File.Exists(Path.ChangeExtension(tnx, ".tndx")));

			Assert.Equal(0, Helpers.Run("secret\n", tnx).ExitCode);
			string tndx = Path.ChangeExtension(tnx, ".tndx");
			using (DataFile9 file = new DataFile9())
			{
				// The password of the old file becomes the zip password of the new one.
				Assert.Throws<Exceptions.AuthenticationFailedException>(() => Helpers.Open(file, tndx, "wrong"));
				Helpers.Open(file, tndx, "secret");
				Assert.Equal(2, file.Root.Count);
			}
		}

		[Fact]
		public void NotesAreConvertedToTheAskedType()
		{
			string rtf = @"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard Rich words\par}";
			string tnx = Helpers.MakeOldFile(Helpers.NewFolder(), noteType: NoteTypes.RichTextFormat, noteA: rtf);
			// The argument after the file picks the note type of the new file; the RTF note is
			// expected as plain words.
			Assert.Equal(0, Helpers.Run(null, tnx, "TextileFormat").ExitCode);
			using (DataFile9 file = new DataFile9())
			{
				file.Open(Path.ChangeExtension(tnx, ".tndx"));
				Assert.Equal(NoteTypes.TextileFormat, file.NoteType);
				Assert.Equal("Rich words", file.Root[0].Note.Trim());
			}
		}

		[Fact]
		public void NewFileConvertsBackToVersion81()
		{
			string tnx = Helpers.MakeOldFile(Helpers.NewFolder(), "secret");
			Helpers.Run("secret\n", tnx);
			// The .tnx is removed so the one checked below is written by the back conversion.
			File.Delete(tnx);
			// The single input line answers the zip password prompt, whose text appears in the
			// output.
			var run = Helpers.Run("secret\n", Path.ChangeExtension(tnx, ".tndx"));
			Assert.Equal(0, run.ExitCode);
			Assert.Contains("Zip password", run.Output);
			Assert.Contains(tnx, run.Output);

			DataFile old = new DataFile(tnx);
			// The handler accepts the password only if it is the hash of secret.
			old.CheckPassword += (sender, e) => e.CheckPassed = e.Password.SequenceEqual(DataFile.GetPasswordHash("secret"));
			Assert.Equal(DataFile.LoadResult.Success, old.Load());
			Assert.Equal("8.1", old.GetVersion());
			StdItem a = (StdItem)old.Root.GetChildren().First();
			StdItem c = (StdItem)old.Root.GetChildren().Last();
			Assert.Equal("B", a.GetChildren().Single().Name);
			Assert.Equal("Work", a.Category);
			Assert.Equal("Note of A", a.Note);
			// The item link is restored as a reference to the very object loaded as C.
			Assert.Same(c, a.Links.Last().ItemLink);
		}

		[Fact]
		public void NewFileWithAnOldStyleKeyAsksForItAndUpgrades()
		{
			string tndx = Helpers.MakeNewFile(Helpers.NewFolder());
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				// A key hash is put into the file's Password, which the program must then ask for.
				file.Password = DataFile9.GeneratePasswordHash("key");
				file.Modified = true;
				file.Save();
			}
			Assert.Contains("AuthenticationFailed", Helpers.Run("nokey\n", tndx).Output);
			// Given the key, the run rewrites the file: afterwards key opens it as the zip
			// password and Password is empty.
			Assert.Equal(0, Helpers.Run("key\n", tndx).ExitCode);
			using (DataFile9 file = new DataFile9())
			{
				Assert.Throws<Exceptions.AuthenticationFailedException>(() => Helpers.Open(file, tndx, "nokey"));
				Helpers.Open(file, tndx, "key");
				Assert.Null(file.Password);
			}
		}

		[Fact]
		public void RefusalsAreReportedWithAFailingExitCode()
		{
			Assert.Equal(1, Helpers.Run(null).ExitCode);
			string dir = Helpers.NewFolder();
			string tnx = Path.Combine(dir, "new.tnx");
			Assert.True(new DataFile(tnx, NoteTypes.PlainText).Save(700));
			// Each refusal prints the converter's result name as its first line.
			Assert.Equal((1, "VersionNotSupported"), Trimmed(Helpers.Run(null, tnx)));

			Assert.True(new DataFile(tnx, NoteTypes.RichInk).Save(610));
			Assert.Equal((1, "InkCtrlNotAvailable"), Trimmed(Helpers.Run(null, tnx)));

			Assert.Equal((1, "FileNotFound"), Trimmed(Helpers.Run(null, Path.Combine(dir, "missing.tnx"))));
			Assert.Equal((1, "FileNotFound"), Trimmed(Helpers.Run(null, Path.Combine(dir, "missing.tndx"))));
			Assert.False(File.Exists(Path.Combine(dir, "missing.tnx")));
			Assert.Equal((1, "Usage: TreNotesFileConv <file> [PlainText|TextileFormat]"), Trimmed(Helpers.Run(null, tnx, "Markdown")));

			string tndx = Helpers.MakeNewFile(dir);
			using (DataFile9 file = new DataFile9())
			{
				file.Open(tndx);
				// A .tndx whose note type is RichTextFormat is refused by Open.
				file.NoteType = NoteTypes.RichTextFormat;
				file.Modified = true;
				file.Save();
			}
			Assert.Equal((1, "FeatureModeNotSupported"), Trimmed(Helpers.Run(null, tndx)));

			// The database is pulled out of the zip, its Version changed, and put back, so Open
			// sees a version it does not accept.
			string db = Path.Combine(dir, DataFile9.DbFileName);
			ZipFileOps2.ExtractFile(tndx, DataFile9.DbFileName, db, null);
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
			{
				connection.Open();
				new SQLiteCommand("UPDATE FileData SET Version = 702", connection).ExecuteNonQuery();
			}
			ZipFileOps2.UpdateFile(tndx, DataFile9.DbFileName, db, null);
			Assert.Equal((1, "NewVersionRequired"), Trimmed(Helpers.Run(null, tndx)));
		}

		static (int, string) Trimmed((int ExitCode, string Output) run)
		{
			// Skips leading output lines that start with Could not set X, then trims, so the
			// checks see only the program's own first line.
			return (run.ExitCode, run.Output.Split('\n').First(l => !l.StartsWith("Could not set X")).Trim());
		}
	}
}
