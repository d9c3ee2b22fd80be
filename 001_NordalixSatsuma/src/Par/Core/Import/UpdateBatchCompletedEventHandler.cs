/*
 * Callback raised after an update batch, given its record count.
 */
namespace Nordalix.Satsuma.Par.Core.Import
{
	public delegate void UpdateBatchCompletedEventHandler(int count);
}
