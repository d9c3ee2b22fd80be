/*
 * Exception for adding an attribute a template already has; the message names both the template
 * and the attribute.
 */
namespace Nordalix.Database.Administration.Core
{
	public class TemplateAttributeExistsException : TemplateException
	{
		public TemplateAttributeExistsException(string name, string attribute)
			: base(string.Format("The '{0}' template already has an attribute named '{1}'.", name, attribute))
		{
		}
	}
}
