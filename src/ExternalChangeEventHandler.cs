/*
 * Delegate signature for handlers of events carrying ExternalChangeEventArgs.
 */
namespace TreNotes
{
	delegate void ExternalChangeEventHandler(object sender, ExternalChangeEventArgs e);
}
