/*
 * A list of XML records limited to one table type. It can create new record elements in a shared
 * document and serialize all records into one <records> document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Nordalix.Satsuma.Data
{
	public class XmlRecords<T> : List<T> where T : XmlRecord
	{
		XmlDocument _document;
		TableType _type;

		public XmlRecords(TableType type)
		{
			_type = type;
		}

		public TableType Type
		{
			get { return _type; }
		}

		public new void Add(T item)
		{
			// A collection typed None accepts records of any type.
			if (Type != TableType.None && item.Type != this.Type)
			{
				throw new Exception(
					string.Format("Only records of type [{0}] can be added to this collection.",
					Type.ToString()));
			}

			base.Add(item);
		}

		public new void AddRange(IEnumerable<T> items)
		{
			// Every item is checked before any is added, so a single mismatch adds nothing.
			if (Type != TableType.None)
			{
				foreach (T item in items)
				{
					if (item.Type != this.Type)
					{
						throw new Exception(
							string.Format("Only records of type [{0}] can be added to this collection.",
							Type.ToString()));
					}
				}
			}

			base.AddRange(items);
		}

		internal XmlElement CreateNew()
		{
			if (this.Type == TableType.None)
			{
				throw new InvalidOperationException();
			}

			// One document is created on first use and reused, so all new elements share its
			// <records/> root; a type named History gives a <history> element.
			if (_document == null)
			{
				_document = new XmlDocument();
				_document.LoadXml(@"<?xml version=""1.0"" encoding=""utf-16""?><records/>");
			}

			XmlElement node = _document.CreateElement(this.Type.ToString().ToLower());
			_document.DocumentElement.AppendChild(node);

			return node;
		}

		public string ToXml()
		{
			XmlDocument document = null;
			List<XmlNode> nodes = new List<XmlNode>();

			foreach (XmlRecord record in this)
			{
				nodes.Add(record.Node);
			}

			if (nodes.Count > 0)
			{
				document = new XmlDocument();
				document.LoadXml(@"<?xml version=""1.0"" encoding=""utf-16""?><records/>");

				foreach (XmlNode node in nodes)
				{
					// Each node is deep-copied, leaving the records' own nodes untouched; with no
					// records the result is an empty string rather than an empty <records/>.
					XmlNode clone = document.ImportNode(node, true);

					if (clone != null)
					{
						document.DocumentElement.AppendChild(clone);
					}
				}
			}

			if (document == null)
			{
				return string.Empty;
			}

			return document.OuterXml;
		}
	}
}
