/*
 * Callback shape for import progress, carrying its details in one argument object.
 */
namespace Nordalix.Satsuma.Par.Core.Import
{
	internal delegate void ProgressReportEventHandler(ProgressReportEventArgs e);
}
