namespace Nordalix.Satsuma.Data.Pro
{
	// The field type codes of the CRM host's structure XML: a field's "fieldtype" attribute holds
	// an HSatFieldType, its "type" attribute the subtype of that field type (0 is the plain kind).
	// 16 is the relation code the CRM's field templates use (part 004); the host must send these.

	public enum HSatFieldType
	{
		TEXT = 1,
		INTEGER = 2,
		DECIMAL = 3,
		DATE = 4,
		MEMO = 5,
		URL = 6,
		XML = 7,
		HTML = 8,
		GEOGRAPHY = 9,
		YESNO = 10,
		DOCUMENT = 11,
		FIXEDTEXT = 12,
		USERLINK = 13,
		SET = 14,
		OPTION = 15,
		INTERNLINK = 16,
		INTERNLINKEX = 17,
		SYSTEM = 18,
		AUTOMATIC = 19,
		SQL = 20,
		COLORDATA = 21
	}

	public enum HSatIntegerType
	{
		GRADE = 1,
		SMILEY = 2
	}

	public enum HSatDecimalType
	{
		CURRENCY = 1,
		PERCENT = 2
	}

	public enum HSatDateType
	{
		DATE = 1,
		TIME = 2,
		QUARTER = 3,
		WEEK = 4,
		YEAR = 5,
		MONTH = 6,
		FOURMONTHS = 7,
		SIXMONTHS = 8,
		DATETIMESECONDS = 9
	}

	public enum HSatUrlType
	{
		EMAIL = 1,
		LIMEURL = 2
	}

	public enum HSatXmlType
	{
		NODELIST = 1
	}

	public enum HSatFixedTextType
	{
		PHONE = 1,
		SMS = 2,
		FAX = 3,
		HISTORY = 4
	}
}
