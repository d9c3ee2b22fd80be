/*
 * Describes a schema table: its fields, id, type and primary key field name.
 */
namespace Nordalix.Satsuma.Data
{
	public interface ITable : IItem
	{
		FieldsBase Fields { get; }
		string Id { get; }
		string PrimaryKeyFieldName { get; }
		TableType Type { get; }
	}
}
