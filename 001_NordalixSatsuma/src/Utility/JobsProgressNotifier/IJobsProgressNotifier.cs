/*
 * Notifier contract raising an event whenever a job is added.
 */
namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
	public interface IJobsProgressNotifier
	{
		event JobProgressEventHandler JobAdded;
	}
}
