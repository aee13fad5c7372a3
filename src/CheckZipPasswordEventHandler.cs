/*
 * Delegate signature for handlers of events carrying CheckZipPasswordEventArgs.
 */
namespace TreNotes
{
	delegate void CheckZipPasswordEventHandler(object sender, CheckZipPasswordEventArgs e);
}
