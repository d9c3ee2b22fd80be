/*
 * Callback carrying one job progress event argument object.
 */
namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
	public delegate void JobProgressEventHandler(JobProgressEventArgs e);
}
