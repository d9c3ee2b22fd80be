/*
 * Categories of entries written to the process log.
 */
namespace Nordalix.Satsuma.Par
{
	internal enum ProcessLogType
	{
		File,
		Update,
		Add,
		Unregister
	}
}
