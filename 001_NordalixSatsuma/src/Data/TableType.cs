/*
 * Numbers CRM table kinds; SOS is pinned at 12, so no member takes 10 or 11.
 */
namespace Nordalix.Satsuma.Data
{
	public enum TableType
	{
		None = 0,
		Company,
		Person,
		Project,
		ToDo,
		Note,
		CoWorker,
		Document,
		Campaign,
		History,
		SOS = 12,
		Office,
		Product,
		Article,
		Category,
	}
}
