/*
 * One schema table read from an XML element, with its fields built from its child field elements
 * when first requested.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Nordalix.Satsuma.Data.Pro
{
	public class Table : ItemBase, ITable
	{
		Fields _fields;
		DatabaseStructure _structure;
		XmlElement _table;

		internal Table(DatabaseStructure structure, XmlElement table)
			: base()
		{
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

		public FieldsBase Fields
		{
			get
			{
				// Built once, from direct ./field children only, and kept for later reads.
				if (_fields == null)
				{
					_fields = new Fields(_structure, this);
					_fields.AddRange(_table.SelectNodes("./field"));
				}

				return _fields;
			}
		}

		public string Id
		{
			get { return this.GetAttribute("idtable"); }
		}

		public string PrimaryKeyFieldName
		{
			// Formed from the name: a table named company gives idcompany.
			get { return string.Format("id{0}", Name); }
		}

		public TableType Type
		{
			get
			{
				TableType type = TableType.None;

				try
				{
					// The table type comes from the label attribute. A missing or non-numeric
					// value gives None, and any other integer is cast as it stands.
					type = (TableType)this.GetAttribute("label", (int)TableType.None);
				}
				catch
				{
					type = TableType.None;
				}

				return type;
			}
		}

		protected override XmlElement Xml
		{
			get { return _table; }
		}
	}
}
