/*
 * Import progress stages, from whole-import begin and end through per-file tasks.
 */
namespace Nordalix.Satsuma.Par.Core.Import
{
	internal enum ProgressStatus
	{
		None = 0,
		BeginImport,
		EndImport,
		EndImportCancelled,
		EndImportFailed,
		BeginFileImport,
		EndFileImport,
		EndFileImportCancelled,
		BeginFileImportTask,
		UpdateFileImportTask,
		EndFileImportTask
	}
}
