/*
 * Holds a database schema parsed from XML text; LoadXml throws on malformed input.
 */
using System.Collections.Generic;

namespace Nordalix.Satsuma.Data.Pro
{
	public class DatabaseStructurePro : DatabaseStructure
	{
		Tables _tables = null;
		System.Xml.XmlDocument _xmlDocument = null;

		public DatabaseStructurePro(string xmlText) : base()
		{
			_xmlDocument = new System.Xml.XmlDocument();
			_xmlDocument.LoadXml(xmlText);
		}

		public System.Xml.XmlDocument Xml
		{
			get { return _xmlDocument; }
		}

		public override TablesBase Tables
		{
			get
			{
				// Tables are built from the /database/table elements on first read, and the same
				// instance is reused afterwards.
				if (_tables == null)
				{
					_tables = new Tables(this);
					_tables.AddRange(_xmlDocument.SelectNodes("/database/table"));
				}

				return _tables;
			}
		}
	}
}
