/*
 * Callback raised after an unregister batch, given its record count.
 */
namespace Nordalix.Satsuma.Par.Core.Import
{
	public delegate void UnregisterBatchCompletedEventHandler(int count);
}
