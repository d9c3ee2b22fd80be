namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if an attribute value is required but not provided.
	/// </summary>
	public class AttributeValueIsRequiredException : AttributeException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute name that needs a value.</param>
		/// <param name="ownerTypes">The owner types that the attribute apply to.</param>
		public AttributeValueIsRequiredException(string attribute, string ownerTypes)
			: base(string.Format("The '{0}' attribute for {1} must have a value.", attribute, ownerTypes))
		{
		}

		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute that needs a value.</param>
		/// <param name="ownerType">The owner type.</param>
		/// <param name="ownerId">The owner id.</param>
		public AttributeValueIsRequiredException(string attribute, string ownerType, int ownerId)
			: base(string.Format("The '{0}' attribute for {1} with id '{2}' must have a value.", attribute, ownerType, ownerId))
		{
		}
	}
}
