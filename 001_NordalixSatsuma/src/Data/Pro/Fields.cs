/*
 * A table's field list, filled from the field elements of the schema XML.
 */
using System;
using System.Xml;

namespace Nordalix.Satsuma.Data.Pro
{
	public class Fields : FieldsBase
	{
		DatabaseStructure _structure;
		ITable _table;

		internal Fields(DatabaseStructure structure, ITable table) : base()
		{
			// Both the table and the structure are required; a null one throws.
			if (table == null)
			{
				throw new System.Exception("The parameter [table] cannot be null.");
			}
			if (structure == null)
			{
				throw new System.Exception("The parameter [structure] cannot be null.");
			}

			_table = table;
			_structure = structure;
		}

		internal void AddRange(XmlNodeList fieldNodes)
		{
			foreach (XmlNode fieldNode in fieldNodes)
			{
				// Nodes that are not elements are skipped, and a field whose Type resolves to None
				// is left out.
				if (fieldNode is XmlElement)
				{
					Field field = new Field(_structure, _table, fieldNode as XmlElement);

					if (field.Type != FieldType.None)
					{
						this.Add(field);
					}
				}
			}
		}
	}
}
