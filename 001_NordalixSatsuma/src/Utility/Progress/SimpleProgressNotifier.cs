/*
 * Contract raising export events for initialization, updates and completion, with messages passed
 * as plain strings.
 */
namespace Nordalix.Satsuma.Utility.Progress
{
	public interface SimpleProgressNotifier
	{
		event SimpleProgressCompletedEventHandler ExportCompleted;
		event SimpleProgressEventHandler ExportInitialized;
		event SimpleProgressEventHandler ExportUpdated;
	}
}
