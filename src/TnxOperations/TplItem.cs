/*
 * Extends StdItem with a template name, a note type and a binary record: the name, an Int16 note
 * type code, the base item fields, then an Int32 length and the note bytes, UTF-8 for Rich Text
 * and UTF-16 otherwise. Records of version 553 or below hold the base fields and note before the
 * name. ApplyTemplate copies a template's settings onto an existing item.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using DordeLin.Extensions;

namespace TreNotes.TnxOperations
{
	class TplItem : StdItem, IComparable<TplItem>
	{
		public string TemplateName { get; set; }
		public NoteTypes NoteType { get; set; }

		public TplItem()
		{
			NoteType = NoteTypes.PlainText;
		}

		public TplItem(BinaryReader reader, int version)
		{
			if (version <= 553)
			{
				this.Restore(reader, version);
				int BytesLength = reader.ReadInt32();
				if (BytesLength > 0)
				{
					byte[] data = reader.ReadBytes(BytesLength);

					switch (NoteType)
					{
						case NoteTypes.PlainText:
							this.Note = Encoding.Unicode.GetString(data);
							break;
						case NoteTypes.RichTextFormat:
							this.Note = Encoding.UTF8.GetString(data);
							break;
					}
				}
			}
			TemplateName = reader.RestoreString();

			// version 1.7.0
			short NoteTypeInt = reader.ReadInt16();
			// Unknown codes leave NoteType as it was.
			switch (NoteTypeInt)
			{
				// Codes 0 to 3 match the enum's own values, which Store writes.
				case 0:
					NoteType = NoteTypes.PlainText;
					break;
				case 1:
					NoteType = NoteTypes.RichInk;
					break;
				case 2:
					NoteType = NoteTypes.RichTextFormat;
					break;
				case 3:
					NoteType = NoteTypes.TextileFormat;
					break;
			}

			if (version > 553)
			{
				this.Restore(reader, version);
				int BytesLength = reader.ReadInt32();
				if (BytesLength > 0)
				{
					byte[] data = reader.ReadBytes(BytesLength);

					// Textile notes are stored as UTF-16, as Store writes them.
					switch (NoteType)
					{
						// Rich ink notes match no case, so their bytes are consumed but Note is
						// not set from them.
						case NoteTypes.PlainText:
						case NoteTypes.TextileFormat:
							this.Note = Encoding.Unicode.GetString(data);
							break;
						case NoteTypes.RichTextFormat:
							this.Note = Encoding.UTF8.GetString(data);
							break;
					}
				}
			}
		}

		public void Store(BinaryWriter writer, int version)
		{
			writer.StoreString(TemplateName);

			// Writes the enum's underlying value, so Textile is stored as 3.
			writer.Write((short)NoteType);

			base.Store(writer, version);

			// the note, in the encoding the reader uses for the note type
			byte[] data = (Note == null) ? new byte[0] : (NoteType == NoteTypes.RichTextFormat ? Encoding.UTF8 : Encoding.Unicode).GetBytes(Note);
			// A null note is written as a zero length with no bytes, which the reader skips.
			writer.Write(data.Length);
			writer.Write(data);
		}

		public void ApplyTemplate(StdItem target)
		{
			// Besides progress, the created, completed and reminder times stay as the target had
			// them.
			target.Name = Name;
			target.IconIndex = IconIndex;
			target.Category = Category;
			target.TaskTime = TaskTime;
			target.TimeType = TimeType;
			target.Colour = Colour;
			target.DueDate = DueDate;
			target.StatusType = StatusType;
			target.Priority = Priority;

			target.ShowIcon = ShowIcon;
			target.AutoStatus = AutoStatus;
			target.Italic = Italic;
			target.Bold = Bold;
			// don't try to copy progress

			if (!string.IsNullOrEmpty(Note))
			{
				// An empty template note keeps the target's existing note rather than clearing it.
				target.Note = Note;
			}
		}

		public int CompareTo(TplItem other)
		{
			// Culture-sensitive comparison by template name.
			return (this.TemplateName.CompareTo(other.TemplateName));
		}

		public override string ToString()
		{
			return TemplateName;
		}
	}
}
