/*
 * Adds exporting to a client dispatcher: a target folder, a main table with sub tables, per-table
 * export counts, and progress notification.
 */
using System.Collections.Generic;

using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility.Progress;

namespace Nordalix.Satsuma.Client
{
	public interface IExportDispatcher : IClientDispatcher, SimpleProgressNotifier
	{
		string ExportFolder { get; set; }
		TableType MainTable { get; }
		List<TableType> SubTables { get; }

		void Export(List<TableType> subTables);
		int GetExportCount(TableType table);
	}
}
