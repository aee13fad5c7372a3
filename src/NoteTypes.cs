namespace TreNotes
{
	/// <summary>
	/// Defines the note content type
	/// </summary>
	enum NoteTypes
	{
		/// <summary>
		/// Plain text note
		/// </summary>
		PlainText,
		
		/// <summary>
		/// Rich ink 
		/// </summary>
		RichInk,

		/// <summary>
		/// Rich Text Format 
		/// </summary>
		RichTextFormat,

		/// <summary>
		/// Wiki Format
		/// </summary>
		TextileFormat
	}
}
