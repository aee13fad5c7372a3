using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// DataFile9 extracts every database to one fixed name in the temp folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TreNotes.Tests
{
	static class Helpers
	{
		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "trenotes-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Opens a .tndx, giving the zip password as the program's handler does when asked.
		/// </summary>
		public static void Open(DataFile9 file, string path, string zipPassword)
		{
			file.CheckZipPassword += (sender, e) =>
			{
				e.File.SetPassword(zipPassword.ToCharArray());
				e.CheckPassed = e.File.ExtractDatabase();
				e.Password = e.File.Password2;
			};
			file.Open(path);
		}

		/// <summary>
		/// Runs the built program as a user does, with the given lines on its standard input.
		/// </summary>
		public static (int ExitCode, string Output) Run(string input, params string[] args)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TreNotesFileConv.exe");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (Process process = Process.Start(info))
			{
				process.StandardInput.Write(input ?? string.Empty);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, output);
			}
		}

		/// <summary>
		/// A .tndx written by the program from the old file of MakeOldFile.
		/// </summary>
		public static string MakeNewFile(string dir)
		{
			string tnx = MakeOldFile(dir);
			Run(null, tnx);
			return Path.ChangeExtension(tnx, ".tndx");
		}

		/// <summary>
		/// Writes an 8.1 file through DataFile: item A (category, note, and one link of each kind,
		/// the item link pointing forward at C) holding B, then C.
		/// </summary>
		public static string MakeOldFile(string dir, string password = null, NoteTypes noteType = NoteTypes.PlainText, string noteA = "Note of A")
		{
			string path = Path.Combine(dir, "notes.tnx");
			DataFile file = new DataFile(path, noteType);
			file.Password = DataFile.GetPasswordHash(password);
			file.Root.Name = "My Tree";
			StdItem a = new StdItem(900, "A") { Category = "Work", Note = noteA, Priority = 3, Bold = true, DueDate = new DateTime(2026, 5, 1, 9, 30, 0) };
			StdItem b = new StdItem(901, "B") { TaskTime = "2", TimeType = 1, Italic = true, Colour = System.Drawing.Color.FromArgb(unchecked((int)0xFF0000FF)) };
			StdItem c = new StdItem(902, "C");
			file.Root.Add(a);
			a.Add(b);
			file.Root.Add(c);
			b.Progress = 50;
			a.AutoStatus = true;
			c.Progress = 100;
			c.CompletedTime = new DateTime(2025, 1, 2, 3, 4, 5);
			a.Links.Add(new LinkItem { Name = "Site", Link = "http://example.com/" });
			a.Links.Add(new LinkItem { Name = "Mail", Link = "mailto:me@example.com" });
			a.Links.Add(new LinkItem { Name = "Phone", Link = "ph:5551234" });
			a.Links.Add(new LinkItem { Name = "Doc", Link = "/home/me/doc.txt" });
			a.Links.Add(new LinkItem { Name = "ToC", ItemLink = c });
			Assert.True(file.Save(610));
			return path;
		}
	}
}
