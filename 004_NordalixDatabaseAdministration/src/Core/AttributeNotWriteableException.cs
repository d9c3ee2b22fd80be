namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if an attribute is not writeable.
	/// </summary>
	public class AttributeNotWriteableException : AttributeException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute name that was not writeable.</param>
		public AttributeNotWriteableException(string attribute)
			: base(string.Format("The '{0}' attribute is not writeable.", attribute))
		{
		}

		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute that is not writeable.</param>
		/// <param name="ownerType">The owner type.</param>
		/// <param name="ownerId">The owner id.</param>
		public AttributeNotWriteableException(string attribute, string ownerType, int ownerId)
			: base(string.Format("The '{0}' attribute for {1} with id '{2}' is not writeable.",
			attribute, ownerType, ownerId))
		{
		}
	}
}
