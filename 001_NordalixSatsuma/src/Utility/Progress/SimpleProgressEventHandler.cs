/*
 * Callback passing a sender and a plain progress message string.
 */
namespace Nordalix.Satsuma.Utility.Progress
{
	public delegate void SimpleProgressEventHandler(object sender, string Message);
}
