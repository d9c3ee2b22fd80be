/*
 * Job progress lifecycle states covering notifier, job and task levels.
 */
namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
	public enum ProgressStatus
	{
		None = 0,
		Initialized,

		Completed,

		JobInitialized,

		JobCompleted,

		TaskInitialize,

		TaskCompleted,

		TaskUpdate,
	}
}
