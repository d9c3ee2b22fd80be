/*
 * Compares the XML structures of two open databases and records where they differ. The source side
 * reads OriginalXml and the target side reads Xml, each cached on first access. Table comparisons
 * work on parsed copies and remove every attribute or field that matches, so whatever is left on a
 * copy is a difference. Differing tables and fields are appended to SourceStructureLog and
 * TargetStructureLog, which are <database> elements created on demand. Attribute checks are driven
 * by the source database's attribute metadata, with separate rules for locale strings, policies,
 * categories, files and default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Meta;

namespace Nordalix.Database.Administration.Full.Utils
{
	public class Comparer
	{
		private XElement _sourceStructure;
		private XElement _sourceStructureLog;
		private XElement _targetStructure;
		private XElement _targetStructureLog;

		/// <summary>
		/// Finds the &lt;string&gt; element under any &lt;category&gt; of the source structure
		/// whose idstring equals the attribute's value, ignoring case. A null attribute gives null,
		/// and SingleOrDefault throws if two strings share the id.
		/// </summary>
		private XElement GetSourceString(XAttribute attribute)
		{
			if (attribute == null)
			{
				return null;
			}

			return this.SourceStructure
				.Elements("category")
				.Elements("string")
				.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("idstring"), attribute.Value, true) == 0);
		}

		/// <summary>
		/// Same lookup, run against the target structure.
		/// </summary>
		private XElement GetTargetString(XAttribute attribute)
		{
			if (attribute == null)
			{
				return null;
			}

			return this.TargetStructure
				.Elements("category")
				.Elements("string")
				.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("idstring"), attribute.Value, true) == 0);
		}

		public Comparer(Database sourceDatabase, Database targetDatabase)
		{
			if (sourceDatabase == null || sourceDatabase.IsOpen == false)
			{
				throw new ArgumentException("source database must specified and it must be open.");
			}

			if (targetDatabase == null || targetDatabase.IsOpen == false)
			{
				throw new ArgumentException("target database must specified and it must be open.");
			}

			this.SourceDatabase = sourceDatabase;
			this.TargetDatabase = targetDatabase;
		}

		public Database SourceDatabase { get; private set; }

		/// <summary>
		/// Read once and cached, so later calls return the same element.
		/// </summary>
		public XElement SourceStructure
		{
			get
			{
				if (_sourceStructure == null)
				{
					_sourceStructure = this.SourceDatabase.OriginalXml;
				}

				return _sourceStructure;
			}
		}
		public XElement SourceStructureLog
		{
			get
			{
				if (_sourceStructureLog == null)
				{
					_sourceStructureLog = new XElement("database");
				}

				return _sourceStructureLog;
			}
		}

		public Database TargetDatabase { get; private set; }

		public XElement TargetStructure
		{
			get
			{
				if (_targetStructure == null)
				{
					_targetStructure = this.TargetDatabase.Xml;
				}

				return _targetStructure;
			}
		}
		public XElement TargetStructureLog
		{
			get
			{
				if (_targetStructureLog == null)
				{
					_targetStructureLog = new XElement("database");
				}

				return _targetStructureLog;
			}
		}

		/// <summary>
		/// Returns false if any table differs. The logs are filled as a side effect.
		/// </summary>
		public bool CompareAll()
		{
			var result = true;

			#region tables...

			if (this.CompareTables() == false)
			{
				result = false;
			}
			#endregion

			return result;
		}

		/// <summary>
		/// Counts two attributes as equal when both are blank or both are non-blank, without
		/// comparing their values; this is used for category references. On a match, both
		/// attributes are removed from their copies.
		/// </summary>
		private bool CompareAttribute(XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			if (string.IsNullOrWhiteSpace(targetAttribute.Value) != string.IsNullOrWhiteSpace(sourceAttribute.Value))
			{
				return false;
			}

			targetAttribute.Remove();
			sourceAttribute.Remove();

			return true;
		}

		/// <summary>
		/// Order matters here. Names and usernames always count as equal and stay in place, and
		/// timestamps are dropped from both sides. Next, locale strings are checked even when one
		/// side is missing. Only after that is a one-sided attribute compared with the metadata
		/// default, so the category, policy, file and plain-value branches always receive both
		/// attributes. For example, a target attribute "0" with no source counterpart matches, and
		/// is removed, when DefaultValueToString() yields "0".
		/// </summary>
		private bool CompareAttribute(AttributeMetadata meta, XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			if (meta == null)
			{
				return true;
			}

			// special cases...
			switch (meta.Name)
			{
				case "username":
				case "name":
					return true;
				case "timestamp":
					// remove...
					if (targetAttribute != null) targetAttribute.Remove();
					if (sourceAttribute != null) sourceAttribute.Remove();
					return true;
			}

			// anything to check?
			if (targetAttribute == null && sourceAttribute == null)
			{
				return true;
			}

			// locale string...
			if (meta.IsLocaleString)
			{
				return this.CompareAttributeString(targetAttribute, sourceAttribute);
			}

			// is template - default values...
			if (targetAttribute != null && sourceAttribute == null)
			{
				// apply defaults...
				return this.CompareAttributeValue(targetAttribute, meta.DefaultValueToString());
			}

			if (targetAttribute == null && sourceAttribute != null)
			{
				// apply defaults...
				return this.CompareAttributeValue(sourceAttribute, meta.DefaultValueToString());
			}

			// rest...
			if (meta.IsCategory)
			{
				return this.CompareAttribute(targetAttribute, sourceAttribute);
			}

			if (meta.IsPolicy)
			{
				return this.CompareAttributePolicy(targetAttribute, sourceAttribute);
			}

			if (meta.IsFile)
			{
				return this.CompareAttributeFile(targetAttribute, sourceAttribute);
			}

			// normal attribute, just compare values...
			// just accept creation attributes...
			if (meta.InCreation && meta.Updateable == false)
			{
				return true;
			}

			return this.CompareAttributeValue(targetAttribute, sourceAttribute);
		}

		/// <summary>
		/// File attributes are accepted as they are and are not removed.
		/// </summary>
		private bool CompareAttributeFile(XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			return true;
		}

		/// <summary>
		/// Both values must be blank, or both set. The policy each id points to is then looked up,
		/// and the two are compared by their name attribute, case-sensitively, so different ids
		/// naming the same policy still match. An id with no policy element yields an empty name.
		/// </summary>
		private bool CompareAttributePolicy(XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			if (string.IsNullOrWhiteSpace(targetAttribute.Value) != string.IsNullOrWhiteSpace(sourceAttribute.Value))
			{
				return false;
			}

			var targetPolicy = this.GetTargetPolicy(targetAttribute);
			var sourcePolicy = this.GetSourcePolicy(sourceAttribute);

			var targetValue = string.Empty;
			if (targetPolicy != null)
			{
				targetValue = targetPolicy.GetAttributeValueString("name");
			}

			var sourceValue = string.Empty;
			if (sourcePolicy != null)
			{
				sourceValue = sourcePolicy.GetAttributeValueString("name");
			}

			if (string.Compare(targetValue, sourceValue) != 0)
			{
				return false;
			}

			targetAttribute.Remove();
			sourceAttribute.Remove();

			return true;
		}

		private bool CompareAttributes(string key, XElement targetElement, XElement sourceElement)
		{
			return this.CompareAttributes(new AttributeMetadataKey(key), targetElement, sourceElement);
		}

		/// <summary>
		/// Walks the target attributes first, then the source attributes that have no same-named
		/// target attribute left. Attributes unknown to the metadata are skipped and stay on the
		/// element. ToList copies each attribute list because matched attributes are removed during
		/// the loops. Metadata is always taken from the source database.
		/// </summary>
		private bool CompareAttributes(AttributeMetadataKey key, XElement targetElement, XElement sourceElement)
		{
			var result = true;

			// basic comparisons...
			if (targetElement == null && sourceElement == null)
			{
				return true;
			}

			// A element present on one side only counts as a difference.
			if (targetElement == null || sourceElement == null)
			{
				return false;
			}

			// get meta...
			var meta = this.SourceDatabase.AttributeProvider.GetAttributeMetadataCollection(key);

			// go thru all attributes...
			foreach (var targetAttribute in targetElement.Attributes().ToList())
			{
				var attributeMeta = meta.Item(targetAttribute.Name.ToString());
				if (attributeMeta == null)
				{
					// the attribute missing in schema metadata...
					continue;
				}

				// lookup the same attribute in the source element...
				XAttribute sourceAttribute = sourceElement.Attributes().SingleOrDefault(a => string.Compare(a.Name.ToString(), attributeMeta.Name, true) == 0);

				if (this.CompareAttribute(attributeMeta, targetAttribute, sourceAttribute) == false)
				{
					result = false;
				}
			}

			// attributes present only in the source element...
			foreach (var sourceAttribute in sourceElement.Attributes().ToList())
			{
				var attributeMeta = meta.Item(sourceAttribute.Name.ToString());
				if (attributeMeta == null)
				{
					continue;
				}

				if (targetElement.Attributes().Any(a => string.Compare(a.Name.ToString(), attributeMeta.Name, true) == 0))
				{
					continue;
				}

				if (this.CompareAttribute(attributeMeta, null, sourceAttribute) == false)
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Each id is resolved to its &lt;string&gt; element. When only one side resolves, it
		/// matches only if that string has no text in any source-database language, and only that
		/// side's attribute is then removed.
		/// </summary>
		private bool CompareAttributeString(XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			var targetString = this.GetTargetString(targetAttribute);
			var sourceString = this.GetSourceString(sourceAttribute);

			// compare...
			if (targetString == null && sourceString == null)
			{
				return true;
			}

			if (targetString != null && sourceString == null)
			{
				// should be empty...
				if (this.CompareAttributeString(targetString) == false)
				{
					return false;
				}

				targetAttribute.Remove();
				return true;
			}

			if (targetString == null && sourceString != null)
			{
				if (this.CompareAttributeString(sourceString) == false)
				{
					return false;
				}

				sourceAttribute.Remove();
				return true;
			}

			// both strings exist: 004 writes a string's active languages only...
			foreach (var language in this.TargetDatabase.Languages.ActiveLanguages)
			{
				if (string.Compare(targetString.GetAttributeValueString(language.Code), sourceString.GetAttributeValueString(language.Code)) != 0)
				{
					return false;
				}
			}

			targetAttribute.Remove();
			sourceAttribute.Remove();
			return true;
		}

		/// <summary>
		/// True when the string element has an empty or missing value for every language of the
		/// source database.
		/// </summary>
		private bool CompareAttributeString(XElement stringElement)
		{
			foreach (var language in this.SourceDatabase.Languages)
			{
				if (string.IsNullOrEmpty(stringElement.GetAttributeValueString(language.Code)) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Requires an exact, case-sensitive match of values. Matched attributes are removed from
		/// both copies.
		/// </summary>
		private bool CompareAttributeValue(XAttribute targetAttribute, XAttribute sourceAttribute)
		{
			if (string.Compare(targetAttribute.Value, sourceAttribute.Value) != 0)
			{
				return false;
			}

			targetAttribute.Remove();
			sourceAttribute.Remove();

			return true;
		}

		/// <summary>
		/// A null default compares as an empty string.
		/// </summary>
		private bool CompareAttributeValue(XAttribute attribute, object value)
		{
			var defaultValue = (value == null ? string.Empty : value.ToString());

			if (string.Compare(attribute.Value, defaultValue) != 0)
			{
				return false;
			}

			attribute.Remove();
			return true;
		}

		private XElement GetSourcePolicy(XAttribute attribute)
		{
			if (attribute == null)
			{
				return null;
			}

			return this.SourceStructure
				.Elements("policy")
				.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("idpolicy"), attribute.Value, true) == 0);
		}

		private XElement GetTargetPolicy(XAttribute attribute)
		{
			if (attribute == null)
			{
				return null;
			}

			return this.TargetStructure
				.Elements("policy")
				.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("idpolicy"), attribute.Value, true) == 0);
		}

		/// <summary>
		/// Each target field is paired with a source field by name, ignoring case, and its
		/// attributes are checked against metadata keyed by the field's type. Fully equal pairs are
		/// removed from their parents. The lazy Elements sequences are counted again at the end, so
		/// the result is true only when neither side has a field left.
		/// </summary>
		private bool CompareFields(IEnumerable<XElement> targetFields, IEnumerable<XElement> sourceFields)
		{
			// compare...
			foreach (var targetField in targetFields.ToArray())
			{
				var key = new AttributeMetadataKey("field", this.TargetDatabase.FieldTypes.Lookup(targetField.GetAttributeValueInt("fieldtype")));
				var sourceField = sourceFields.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("name"), targetField.GetAttributeValueString("name"), true) == 0);

				if (sourceField != null)
				{
					// compare...
					if (CompareAttributes(key, targetField, sourceField) == true)
					{
						targetField.Remove();
						sourceField.Remove();
					}
				}
			}

			return targetFields.Count() == 0 && sourceFields.Count() == 0;
		}

		/// <summary>
		/// Two copies are made for each side: one with no child nodes for the table-attribute
		/// check, and one keeping only fields with idfield of 1000 or more for the field check. A
		/// table found on one side only is logged whole from that side.
		/// </summary>
		public bool CompareTable(string name)
		{
			XElement targetTable = this.GetTargetTable(name, true/*removeFields*/);
			XElement sourceTable = this.GetSourceTable(name, true/*removeFields*/);

			if (targetTable == null && sourceTable == null)
			{
				return true;
			}

			if (targetTable == null && sourceTable != null)
			{
				this.SourceStructureLog.Add(this.GetSourceTable(name, false));
				return false;
			}

			if (targetTable != null && sourceTable == null)
			{
				this.TargetStructureLog.Add(this.GetTargetTable(name, false));
				return false;
			}

			XElement targetTableLog = null;
			XElement sourceTableLog = null;

			// compare attributes...
			var areAttributesEqual = this.CompareAttributes("table", targetTable, sourceTable);
			if (areAttributesEqual == false)
			{
				targetTableLog = targetTable;
				sourceTableLog = sourceTable;
			}

			// compare fields...
			XElement targetTableWithFields = this.GetTargetTable(name, false/*removeFields*/);
			XElement sourceTableWithFields = this.GetSourceTable(name, false/*removeFields*/);

			// CompareFields strips matching fields from these fresh copies, so only the differing
			// fields remain to be added to the logs below.
			if (this.CompareFields(targetTableWithFields.Elements("field"), sourceTableWithFields.Elements("field")) == false ||
				areAttributesEqual == false)
			{
				// When only fields differ, the log gets a bare <table> carrying just idtable to
				// hold them. When attributes differ, the stripped table copy is logged along with
				// its remaining attributes.
				if (targetTableLog == null)
				{
					// create a table without fields that fail...
					targetTableLog = new XElement("table", new XAttribute("idtable", targetTable.GetAttributeValueInt("idtable")));
				}

				if (sourceTableLog == null)
				{
					// create a table without fields that fail...
					sourceTableLog = new XElement("table", new XAttribute("idtable", sourceTable.GetAttributeValueInt("idtable")));
				}

				targetTableLog.Add(targetTableWithFields.Elements("field"));
				sourceTableLog.Add(sourceTableWithFields.Elements("field"));

				this.TargetStructureLog.Add(targetTableLog);
				this.SourceStructureLog.Add(sourceTableLog);
			}

			// targetTableLog is set exactly when something was logged, so null means the tables
			// are equal.
			return targetTableLog == null;
		}

		public bool CompareTables()
		{
			var areEqual = true;

			// Source tables missing from the target are logged here only when idtable is 1000 or
			// more. CompareTable below runs once per target table, so a table present only in the
			// source is not reached there.
			foreach (var sourceTable in SourceStructure.Elements("table"))
			{
				if (sourceTable.GetAttributeValueInt("idtable") >= 1000 &&
					GetTargetTable(sourceTable.GetAttributeValueString("name"), false/*removefields*/) == null)
				{
					// missing table in target!!!
					this.SourceStructureLog.Add(sourceTable);
					areEqual = false;
				}
			}

			foreach (var targetTable in this.TargetStructure.Elements("table"))
			{
				if (this.CompareTable(targetTable.GetAttributeValueString("name")) == false)
				{
					areEqual = false;
				}
			}

			return areEqual;
		}

		private IEnumerable<XElement> GetSourceFields(string table)
		{
			var fields = new List<XElement>();
			var sourceTable = this.GetSourceTable(table, false/*removeFields*/);

			if (sourceTable != null)
			{
				fields.AddRange(sourceTable.Elements("field")
					.Where(e => e.GetAttributeValueInt("idfield") < 1000)
					.Select(e2 => XElement.Parse(e2.ToString())));
			}

			return fields.ToArray();
		}

		/// <summary>
		/// Returns a parsed copy, so removals made during comparison never touch SourceStructure.
		/// With removeFields true, all child nodes are stripped; with false, fields whose idfield
		/// is below 1000 are dropped and the rest are kept. Names match ignoring case, and
		/// SingleOrDefault throws if two tables share a name.
		/// </summary>
		private XElement GetSourceTable(string name, bool removeFields)
		{
			var table = SourceStructure
					.Elements("table")
					.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("name"), name, true) == 0);

			if (table == null)
			{
				return null;
			}

			table = XElement.Parse(table.ToString());

			if (removeFields)
			{
				// remove all fields...
				table.RemoveNodes();
			}
			else
			{
				// remove system fields...
				table.Elements("field").Where(e => e.GetAttributeValueInt("idfield") < 1000).ToList().ForEach(e2 => e2.Remove());
			}

			return table;
		}

		private IEnumerable<XElement> GetTargetFields(string table)
		{
			var fields = new List<XElement>();
			var targetTable = this.GetTargetTable(table, false/*removeFields*/);

			if (targetTable != null)
			{
				fields.AddRange(targetTable.Elements("field")
					.Where(e => e.GetAttributeValueInt("idfield") < 1000)
					.Select(e2 => XElement.Parse(e2.ToString())));
			}

			return fields.ToArray();
		}

		/// <summary>
		/// Mirrors GetSourceTable over TargetStructure.
		/// </summary>
		private XElement GetTargetTable(string name, bool removeFields)
		{
			var table = TargetStructure
					.Elements("table")
					.SingleOrDefault(e => string.Compare(e.GetAttributeValueString("name"), name, true) == 0);

			if (table == null)
			{
				return null;
			}

			table = XElement.Parse(table.ToString());

			if (removeFields)
			{
				// remove all fields...
				table.RemoveNodes();
			}
			else
			{
				// remove system fields...
				table.Elements("field").Where(e => e.GetAttributeValueInt("idfield") < 1000).ToList().ForEach(e2 => e2.Remove());
			}

			return table;
		}
	}
}
