/*
 * Converts the single file named on the command line between the two formats. A .tndx is opened
 * through DataFile9 and written beside it as a .tnx; any other file goes through TnxConverter,
 * which reports the new path. Both ways share CheckPassword, which reads a line from standard
 * input and hashes it as the file's version needs, and DataFile9 also gets CheckZipPassword. The
 * handlers are attached before Open or ConvertToVersion9 so they can be called during it.
 */
using System;
using System.IO;
using System.Linq;
using DordeLin.Utilities;
using TreNotes.TnxOperations;

namespace TreNotes
{
	/// <summary>
	/// Converts a file given on the command line: a .tndx to 8.1, any other file to a .tndx.
	/// Passwords are asked on the console.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			NoteTypes noteType = NoteTypes.PlainText;
			// A second argument must parse as a NoteTypes name, otherwise the usage line is
			// printed; arguments past the second are ignored.
			if (args.Length == 0 || args.Length > 1 && !Enum.TryParse(args[1], out noteType))
			{
				Console.WriteLine("Usage: TreNotesFileConv <file> [PlainText|TextileFormat]");
				return 1;
			}
			string file = args[0];

			if (file.EndsWith(".tndx", StringComparison.OrdinalIgnoreCase))
			{
				DataFile9 file9 = new DataFile9();
				file9.CheckZipPassword += CheckZipPassword;
				file9.CheckPassword += CheckPassword;
				try
				{
					file9.Open(file);
				}
				catch (Exception ex) when (ex is Exceptions.AuthenticationFailedException
					|| ex is Exceptions.NewVersionRequiredException || ex is Exceptions.FeatureModeNotSupportedException
					|| ex is FileNotFoundException)
				{
					// Prints the exception type without its suffix, e.g. FileNotFoundException
					// gives FileNotFound, which the tests match.
					Console.WriteLine(ex.GetType().Name.Replace("Exception", string.Empty));
					return 1;
				}
				string file81 = Path.ChangeExtension(file, ".tnx");
				new TnxConverter().ConvertToVersion81(file9, file81);
				file9.Close();
				Console.WriteLine(file81);
				return 0;
			}

			TnxConverter converter = new TnxConverter();
			converter.CheckPassword += CheckPassword;
			string newFile;
			TnxConverter.ConvertResult result = converter.ConvertToVersion9(file, IntPtr.Zero, noteType, out newFile);
			if (result != TnxConverter.ConvertResult.Success)
			{
				Console.WriteLine(result);
				return 1;
			}
			Console.WriteLine(converter.VersionString);
			Console.WriteLine(newFile);
			return 0;
		}

		static string ReadPassword(string prompt)
		{
			Console.Write(prompt);
			return Console.ReadLine() ?? string.Empty;
		}

		static void CheckPassword(object sender, CheckPasswordEventArgs e)
		{
			string password = ReadPassword("Password: ");
			byte[] hash = e.IsVersion8 ? DataFile.GetPasswordHash(password) : DataFile9.GeneratePasswordHash(password);
			// A null hash counts as a failed check.
			e.CheckPassed = hash != null && hash.SequenceEqual(e.Password);
			// The typed password is kept even when the check fails.
			e.PasswordStore = new EncryptedStore();
			e.PasswordStore.SetData(password.ToCharArray());
		}

		static void CheckZipPassword(object sender, CheckZipPasswordEventArgs e)
		{
			e.File.SetPassword(ReadPassword("Zip password: ").ToCharArray());
			e.CheckPassed = e.File.ExtractDatabase();
			e.Password = e.File.Password2;
		}
	}
}
