/*
 * Standard sender-and-args callback raised when a simple progress run completes.
 */
namespace Nordalix.Satsuma.Utility.Progress
{
	public delegate void SimpleProgressCompletedEventHandler(object sender, SimpleProgressCompletedEventArgs e);
}
