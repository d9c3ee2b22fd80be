namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// The data type of an attribute, as the ADO type code in its "datatype" (other codes have no name here).
	/// </summary>
	public enum AttributeDataType
	{
		Integer = 3,
		Binary = 205
	}
}
