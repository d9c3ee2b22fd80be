/*
 * Callback that reports a work task's import stage with a message.
 */
using Nordalix.Satsuma.Par.Core.Import;

namespace Nordalix.Satsuma.Par
{
	internal delegate void WorkTaskReportEventHandler(ProgressStatus status, string message);
}
