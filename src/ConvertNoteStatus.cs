/*
 * Note conversion outcomes; TnxConverter accepts both Success and SameType as success.
 */
namespace TreNotes
{
	enum ConvertNoteStatus
	{
		Success,
		SameType,
		Failed,
		InkCtrlNotAvailable
	}
}
