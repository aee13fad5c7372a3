/*
 * Keeps a list of item templates and persists it as a binary file: an Int32 format version, an
 * Int32 template count, then each template's own record. Load replaces the list from such a file,
 * or leaves it unchanged when the file does not exist; Save overwrites the file using the current
 * data version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace TreNotes.TnxOperations
{
	class ItemTemplates
	{
		public List<TplItem> Templates { get; set; }

		public ItemTemplates()
		{
			Templates = new List<TplItem>();
		}

		public static string GetTemplateFile()
		{
			// create the file path
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates), "TreNotes.ttp");
		}

		public void DeleteAll()
		{
			Templates.Clear();
		}

		public TplItem GetTemplate(int index)
		{
			return Templates[index];
		}

		public void Load(string filename)
		{
			try
			{
				// FileShare.None makes the open fail while any other handle has the file open.
				using (BinaryReader reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None), new UnicodeEncoding()))
				{
					int version = reader.ReadInt32();

					int TemplateCount = reader.ReadInt32();
					this.Templates = new List<TplItem>(TemplateCount);
					for (int i = 0; i < TemplateCount; ++i)
					{
						// The header version is passed on so each template reads the layout it was
						// written with.
						Templates.Add(new TplItem(reader, version));
					}
				}
			}
			catch (FileNotFoundException)
			{
			}
		}

		public void Save(string filename)
		{
			using (BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None), new UnicodeEncoding()))
			{
				int version = DataFile.DataVersion;  // store version

				// write the file header
				writer.Write(version);

				writer.Write(Templates.Count);
				foreach (TplItem Template in Templates)
				{
					Template.Store(writer, version);
				}
			}
		}
	}
}
