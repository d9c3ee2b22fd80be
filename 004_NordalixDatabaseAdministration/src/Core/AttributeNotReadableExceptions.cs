namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if an attombute is not readable.
	/// </summary>
	public class AttributeNotReadableExceptions : AttributeException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute name that was not readble.</param>
		public AttributeNotReadableExceptions(string attribute)
			: base(string.Format("The '{0}' attribute is not readable.", attribute))
		{
		}
	}
}
