using System;
using System.Windows.Forms;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace TreNotes
{
    class ZipFileOps2
    {

		/// <summary>
		/// Opens the archive read-only and copies the named entry over DestFile, replacing any
		/// existing file at that path. A null password leaves the archive's password unset.
		/// </summary>
		public static void ExtractFile(string ArchiveFile, string Filename, string DestFile, string password)
		{
			using (FileStream fs = new FileStream(ArchiveFile, FileMode.Open, FileAccess.Read))
			{
				using (ZipFile zf = new ZipFile(fs))
				{
					if (password != null)
						zf.Password = password;
					ZipEntry ze = zf.GetEntry(Filename);
					byte[] buffer = new byte[4096];
					using (Stream srcFile = zf.GetInputStream(ze))
					using (FileStream tarFile = File.Create(DestFile))
					{
						StreamUtils.Copy(srcFile, tarFile, buffer);
					}
				}
			}
		}

		/// <summary>
		/// Appends or update the specified file in the ZIP archive
		/// </summary>
		/// <param name="ArchiveFile"></param>
		/// <param name="Filename"></param>
		/// <param name="SrcFile"></param>
		public static void UpdateFile(string ArchiveFile, string Filename, string SrcFile, string password)
        {
			// rename archive in order to create a new one in the original filename
			string OldArchiveFile = Path.Combine(Path.GetDirectoryName(ArchiveFile), Path.GetRandomFileName());
			// The old archive is moved aside first so the new one can be written under the
			// original name. Only the single given entry is written, so any other entries in the
			// old archive are not carried over.
			File.Move(ArchiveFile, OldArchiveFile);

			try
			{
				using (FileStream zfs = new FileStream(ArchiveFile, FileMode.Create))
				{
					using (ZipOutputStream zos = new ZipOutputStream(zfs))
					{
						// Level 3 favours speed over size on a 0 to 9 scale.
						zos.SetLevel(3);		// Compression level
						if (password != null)
							zos.Password = password;

						// source file info is used for date time and size
						FileInfo fi = new FileInfo(SrcFile);
						ZipEntry z = new ZipEntry(Filename);
						z.DateTime = fi.LastWriteTime;
						z.Size = fi.Length;
						// Password-protected entries use 256-bit AES rather than the older zip
						// encryption.
						if (password != null)
							z.AESKeySize = 256;
						zos.PutNextEntry(z);    // adding will create file

						// Copy specified (NEW) file in .NET
						byte[] buffer = new byte[4096];
						using (FileStream srcFile = File.OpenRead(fi.FullName))
						{
							StreamUtils.Copy(srcFile, zos, buffer);
						}

						// we're done with this file!
						zos.CloseEntry();
					}
				}
				// remove
				File.Delete(OldArchiveFile);
			}
			catch (Exception)
			{
				// restore
				File.Copy(OldArchiveFile, ArchiveFile, true);
				// On failure the moved-aside archive is copied back over the partial one and the
				// exception is rethrown.
				File.Delete(OldArchiveFile);
				throw;
			}
		}

		/// <summary>
		/// Detects a password problem only by matching text in the exception message, so a change
		/// to the library's wording would stop it matching.
		/// </summary>
		public static bool IsInvalidPassword(ZipException e)
		{
			string ErrMsg = e.Message.ToLower();
			return ErrMsg.Contains("invalid password") || ErrMsg.Contains("no password");
		}
	}
}
