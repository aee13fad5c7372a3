/*
 * Extends the item model with a template ID, a template name and a note type. Its SQLite
 * constructor reads a template row holding the item's display and task fields, but no level, sort,
 * expansion, reminder, creation or completion columns, so those keep the base defaults. Templates
 * order by TemplateName instead of Name.
 */
using System;
using System.Drawing;
using DordeLin.Extensions;

namespace TreNotes
{
    class TemplateItem : StdItem2, IComparable<TemplateItem>
    {
        #region Core properties
        public long TemplateID { get; set; }

        public string TemplateName { get; set; }

        public NoteTypes NoteType { get; set; }
        #endregion Core properties

        #region Constructors
        public TemplateItem()
        {
            // The base parameterless constructor has already run, so lists and defaults exist;
            // TemplateName stays null until assigned.
            TemplateID = -1;
            NoteType = NoteTypes.PlainText;
        }

        #region Database-loading constructor
        /// <summary>
        /// ItemID stays -1 and CreatedTime is the load time set by the base constructor.
        /// </summary>
        public TemplateItem(System.Data.SQLite.SQLiteDataReader reader)
        {
            TemplateID = reader.GetInt64(reader.GetOrdinal("TemplateID"));
            TemplateName = reader.GetString(reader.GetOrdinal("TemplateName"));
            NoteType = (NoteTypes)reader.GetInt32(reader.GetOrdinal("NoteType"));
            Name = reader.GetString(reader.GetOrdinal("Name"));
            IconIndex = reader.GetInt32(reader.GetOrdinal("Icon"));
            Priority = reader.GetInt32(reader.GetOrdinal("Priority"));
            TextColour = Color.FromArgb(reader.GetInt32(reader.GetOrdinal("Colour")));
            Bold = reader.GetBoolean(reader.GetOrdinal("Bold"));
            Italic = reader.GetBoolean(reader.GetOrdinal("Italic"));
            ShowIcon = reader.GetBoolean(reader.GetOrdinal("ShowIcon"));
            StatusType = (StatusDisplayType)reader.GetInt32(reader.GetOrdinal("StatusType"));
            AutoUpdate = reader.GetBoolean(reader.GetOrdinal("AutoUpdate"));
            // No CompletedTime column is read, so a template at 100 keeps the completion time the
            // setter stamps at load.
            Progress = reader.GetInt32(reader.GetOrdinal("Progress"));
            TaskDate = reader.GetDateTimeEx(reader.GetOrdinal("TaskDate"));
            TaskDuration = reader.GetStringEx(reader.GetOrdinal("TaskDuration"));
            DurationType = reader.GetInt32Ex(reader.GetOrdinal("DurationType"));
            Note = reader.GetStringEx(reader.GetOrdinal("Note"));

            int CategoryIDOrdinal = reader.GetOrdinal("CategoryID");
            if (!reader.IsDBNull(CategoryIDOrdinal))
            {
                Category = new ItemCategory(reader.GetInt64(CategoryIDOrdinal), reader.GetString(reader.GetOrdinal("CategoryName")));
            }
        }
        #endregion Database-loading constructor
        #endregion Constructors

        #region Comparison methods
        public int CompareTo(TemplateItem other)
        {
            // TemplateName must be set on this item; a null name throws on this call.
            return TemplateName.CompareTo(other.TemplateName);
        }
        #endregion Comparison methods
    }
}
