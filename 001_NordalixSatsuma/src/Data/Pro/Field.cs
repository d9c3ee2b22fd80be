/*
 * Reads one field definition from an XML element of the schema document. Simple properties read
 * attributes through ItemBase with fixed defaults, while Type maps the numeric fieldtype and type
 * attributes to a FieldType and caches it. For link fields, RelationField follows the relation
 * elements elsewhere in the same document to the field on the other side, then finds that field in
 * the related table's Fields. The field keeps the owning structure so that related tables can be
 * looked up.
 */
using System;
using System.Reflection;
using System.Xml;

using log4net;

using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Data.Pro
{
	public class Field : ItemBase, IField
	{
		/// <summary>
		/// Errors raised while resolving a relation are logged here rather than thrown.
		/// </summary>
		private static readonly ILog _log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

		System.Xml.XmlElement _field;
		IField _relationField;
		DatabaseStructure _structure;
		/// <summary>
		/// None means not yet resolved; Type fills it in on first read.
		/// </summary>
		FieldType _type = FieldType.None;
		ITable _table;

		internal Field(DatabaseStructure structure, ITable table, XmlElement field)
			: base()
		{
			// All three arguments are required; a null one throws a plain Exception that names it.
			if (table == null)
			{
				throw new System.Exception("The parameter [table] cannot be null.");
			}
			if (field == null)
			{
				throw new System.Exception("The parameter [field] cannot be null.");
			}
			if (structure == null)
			{
				throw new System.Exception("The parameter [structure] cannot be null.");
			}

			_table = table;
			_field = field;
			_structure = structure;
		}

		public DataType DataType
		{
			get
			{
				// A missing or non-numeric attribute gives Text (8); any other integer is cast as
				// it stands, even one with no matching member.
				DataType dataType = DataType.Text;

				try
				{
					dataType = (DataType)this.GetAttribute("datatype", (int)DataType.Text);
				}
				catch
				{
					dataType = DataType.Text;
				}

				return dataType;
			}
		}

		public int Height
		{
			get
			{
				// Defaults to 1 when the attribute is missing or not a number.
				return this.GetAttribute("height", 1);
			}
		}

		public string Id
		{
			// Empty string when the element has no idfield attribute.
			get { return this.GetAttribute("idfield"); }
		}

		public bool IsNullable
		{
			get
			{
				// Only an attribute of exactly 1 counts as nullable; a missing attribute gives 0,
				// so the field is not nullable.
				return this.GetAttribute("isnullable", 0) == 1;
			}
		}

		public FieldLabel Label
		{
			get
			{
				FieldLabel label = FieldLabel.None;

				try
				{
					label = (FieldLabel)this.GetAttribute("label", (int)FieldLabel.None);
				}
				catch
				{
					label = FieldLabel.None;
				}

				return label;
			}
		}

		public int Length
		{
			get
			{
				// Zero when the attribute is missing or non-numeric.
				return this.GetAttribute("length", 0);
			}
		}

		public IField RelationField
		{
			get
			{
				// Only Link fields resolve a relation, so MultiLink and all other types return
				// null. A field that is found is cached, but each early return leaves the cache
				// null, so the lookup runs again on the next read.
				if (_relationField == null && this.Type == FieldType.Link)
				{
					try
					{
						ITable table = _structure.Tables.Lookup(this.GetAttribute("relatedtable"));

						if (table == null)
						{
							return null;
						}

						int idRelation = 0;
						if (!int.TryParse(this.GetAttribute("idrelation"), out idRelation))
						{
							return null;
						}

						int side = 0;
						if (!int.TryParse(this.GetAttribute("relationside"), out side))
						{
							return null;
						}

						// The other side of the relation is taken: relationside 1 selects side 2
						// and any other number selects side 1. So idrelation 12 with side 1
						// queries /database/relation[@idrelation='12']/field[@side='2']/@idfield.
						string path = string.Format("/database/relation[@idrelation='{0}']/field[@side='{1}']/@idfield", idRelation, 1 == side ? 2 : 1);

						XmlNode node = _field.OwnerDocument.SelectSingleNode(path);

						if (node != null && !string.IsNullOrEmpty(node.Value))
						{
							// The related field is matched by its idfield value, not by its name.
							_relationField = table.Fields.Lookup(node.Value, LookupBy.Id);
						}
					}
					catch (Exception exception)
					{
						// Any exception is logged, and the property then returns null.
						_log.Error("Field.RelationField", exception);
					}
				}

				return _relationField;
			}
		}

		public ITable Table
		{
			get { return _table; }
		}

		public FieldType Type
		{
			get
			{
				// The mapping runs only while the cached type is None. A fieldtype that matches no
				// case leaves it None, so the switch runs again on every read, and Fields.AddRange
				// drops such fields.
				if (_type == FieldType.None)
				{
					int fieldType = this.GetAttribute("fieldtype", 0);
					int type = this.GetAttribute("type", 0);

					// fieldtype picks the family and type picks the variant within it. An
					// unmatched type falls to the family's default, e.g. INTEGER with a type other
					// than GRADE or SMILEY becomes Integer.
					switch (fieldType)
					{
						case (int)HSatFieldType.INTEGER:
							{
								switch (type)
								{
									case (int)HSatIntegerType.GRADE:
										{
											_type = FieldType.Grade;
											break;
										}
									case (int)HSatIntegerType.SMILEY:
										{
											_type = FieldType.Smiley;
											break;
										}
									default:
										{
											_type = FieldType.Integer;
											break;
										}
								}

								break;
							}
						case (int)HSatFieldType.DECIMAL:
							{
								switch (type)
								{
									case (int)HSatDecimalType.CURRENCY:
										{
											_type = FieldType.Currency;
											break;
										}
									case (int)HSatDecimalType.PERCENT:
										{
											_type = FieldType.Percent;
											break;
										}
									default:
										{
											_type = FieldType.Decimal;
											break;
										}
								}

								break;
							}
						case (int)HSatFieldType.DATE:
							{
								switch (type)
								{
									case (int)HSatDateType.DATE:
										{
											_type = FieldType.Date;
											break;
										}
									case (int)HSatDateType.TIME:
										{
											_type = FieldType.Time;
											break;
										}
									case (int)HSatDateType.QUARTER:
										{
											_type = FieldType.DateQuarter;
											break;
										}
									case (int)HSatDateType.WEEK:
										{
											_type = FieldType.DateWeek;
											break;
										}
									case (int)HSatDateType.YEAR:
										{
											_type = FieldType.DateYear;
											break;
										}
									case (int)HSatDateType.MONTH:
										{
											_type = FieldType.DateMonth;
											break;
										}
									case (int)HSatDateType.FOURMONTHS:
										{
											_type = FieldType.DateFourMonths;
											break;
										}
									case (int)HSatDateType.SIXMONTHS:
										{
											_type = FieldType.DateSixMonths;
											break;
										}
									case (int)HSatDateType.DATETIMESECONDS:
										{
											_type = FieldType.DateTimeSeconds;
											break;
										}
									default:
										{
											_type = FieldType.DateTime;
											break;
										}
								}

								break;
							}
						case (int)HSatFieldType.MEMO:
							{
								_type = FieldType.Memo;
								break;
							}
						case (int)HSatFieldType.URL:
							{
								switch (type)
								{
									case (int)HSatUrlType.EMAIL:
										{
											_type = FieldType.EMail;
											break;
										}
									case (int)HSatUrlType.LIMEURL:
										{
											_type = FieldType.LimeURL;
											break;
										}
									default:
										{
											_type = FieldType.URL;
											break;
										}
								}

								break;
							}
						case (int)HSatFieldType.XML:
							{
								if (type == (int)HSatXmlType.NODELIST)
								{
									_type = FieldType.XMLNodeList;
								}
								else
								{
									_type = FieldType.XMLNode;
								}

								break;
							}
						case (int)HSatFieldType.HTML:
							{
								_type = FieldType.HTML;
								break;
							}
						case (int)HSatFieldType.GEOGRAPHY:
							{
								_type = FieldType.Geography;
								break;
							}
						case (int)HSatFieldType.YESNO:
							{
								_type = FieldType.YesNo;
								break;
							}
						case (int)HSatFieldType.DOCUMENT:
							{
								_type = FieldType.Document;
								break;
							}
						case (int)HSatFieldType.INTERNLINK:
						case (int)HSatFieldType.INTERNLINKEX:
							{
								// relationsingle defaults to 1, so a missing attribute gives Link
								// and any other number gives MultiLink.
								if (this.GetAttribute("relationsingle", 1) == 1)
								{
									_type = FieldType.Link;
								}
								else
								{
									_type = FieldType.MultiLink;
								}
								break;
							}
						case (int)HSatFieldType.USERLINK:
							{
								_type = FieldType.User;
								break;
							}
						case (int)HSatFieldType.SET:
							{
								_type = FieldType.Set;
								break;
							}
						case (int)HSatFieldType.OPTION:
							{
								_type = FieldType.Option;
								break;
							}
						case (int)HSatFieldType.FIXEDTEXT:
							{
								// FIXEDTEXT without a listed variant is treated as plain Text, the
								// same as TEXT.
								switch (type)
								{
									case (int)HSatFixedTextType.PHONE:
										{
											_type = FieldType.Phone;
											break;
										}
									case (int)HSatFixedTextType.SMS:
										{
											_type = FieldType.SMS;
											break;
										}
									case (int)HSatFixedTextType.FAX:
										{
											_type = FieldType.Fax;
											break;
										}
									case (int)HSatFixedTextType.HISTORY:
										{
											_type = FieldType.History;
											break;
										}
									default:
										{
											_type = FieldType.Text;
											break;
										}
								}

								break;
							}
						case (int)HSatFieldType.TEXT:
							{
								_type = FieldType.Text;
								break;
							}
						case (int)HSatFieldType.SYSTEM:
							{
								_type = FieldType.System;
								break;
							}
						case (int)HSatFieldType.AUTOMATIC:
							{
								_type = FieldType.Automatic;
								break;
							}
						case (int)HSatFieldType.SQL:
							{
								_type = FieldType.SQL;
								break;
							}
						case (int)HSatFieldType.COLORDATA:
							{
								_type = FieldType.Color;
								break;
							}
					}
				}

				return _type;
			}
		}

		public int Width
		{
			get
			{
				// -1 when the attribute is missing or not a number.
				return this.GetAttribute("width", -1);
			}
		}

		protected override XmlElement Xml
		{
			// ItemBase reads every attribute from this element.
			get { return _field; }
		}
	}
}
