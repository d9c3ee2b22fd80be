using System;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if an attribute could not be loaded.
	/// </summary>
	public class LoadAttributeException : AttributeException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="attribute">The attribute name that was not loaded.</param>
		/// <param name="ownerType">The owner type.</param>
		/// <param name="ownerId">The owner id.</param>
		/// <param name="innerException">An inner exception.</param>
		public LoadAttributeException(
			string attribute, string ownerType, int ownerId, Exception innerException)
			: base(string.Format(
				"Failed to load the '{0}' attribute for owner '{1}' with id '{2}'.",
				attribute, ownerType, ownerId),
				innerException)
		{
		}
	}
}
