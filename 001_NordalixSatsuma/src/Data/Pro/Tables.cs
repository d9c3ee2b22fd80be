/*
 * The schema's table list. Lookup by type lets the note, to-do and history tables substitute for
 * one another and then falls back to the document table, so a schema holding only some of them
 * still answers all three requests.
 */
using System;
using System.Xml;

namespace Nordalix.Satsuma.Data.Pro
{
	public class Tables : TablesBase
	{
		DatabaseStructure _structure;

		internal Tables(DatabaseStructure structure) : base()
		{
			if (structure == null)
			{
				throw new System.Exception("The parameter [structure] cannot be null.");
			}

			_structure = structure;
		}

		internal void AddRange(XmlNodeList tableNodes)
		{
			foreach (XmlNode tableNode in tableNodes)
			{
				// Each node is passed as an XmlElement; a node of any other kind becomes null, and
				// the Table constructor throws.
				Table table = new Table(_structure, tableNode as XmlElement);

				this.Add(table);
			}
		}

		public override ITable Lookup(TableType type)
		{
			ITable table = null;

			switch (type)
			{
				case TableType.Note:
					{
						table = base.Lookup(type);

						if (table == null)
						{
							table = base.Lookup(TableType.History);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.ToDo);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.Document);
						}

						break;
					}
				case TableType.ToDo:
					{
						table = base.Lookup(TableType.ToDo);

						if (table == null)
						{
							table = base.Lookup(TableType.History);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.Note);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.Document);
						}

						break;
					}
				case TableType.History:
					{
						table = base.Lookup(type);

						if (table == null)
						{
							table = base.Lookup(TableType.Note);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.ToDo);
						}

						if (table == null)
						{
							table = base.Lookup(TableType.Document);
						}

						break;
					}
				default:
					{
						// Every other type is looked up directly, with no fallback.
						table = base.Lookup(type);

						break;
					}
			}

			return table;
		}
	}
}
