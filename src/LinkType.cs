/*
 * Link kinds; Item links carry an item ID rather than link text.
 */
namespace TreNotes
{
	enum LinkType
	{
		None = 0,
		File = 1,
		Email = 2,
		URL = 3,
		Phone = 4,
		Item = 5,
		Attachment = 6
	}
}
