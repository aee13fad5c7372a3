/*
 * Delegate signature for handlers of events carrying CheckPasswordEventArgs.
 */
namespace TreNotes
{
	delegate void CheckPasswordEventHandler(object sender, CheckPasswordEventArgs e);
}
