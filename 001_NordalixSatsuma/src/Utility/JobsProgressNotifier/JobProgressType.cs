/*
 * How job progress is measured: none, by percent or by step.
 */
namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
	public enum JobProgressType
	{
		None = 0,
		Percent = 1,
		Step = 2
	}
}
