/*
 * Exception for a required template property that was left unset; the message takes the property
 * name and reads template.Name, so the template must not be null.
 */
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Core
{
	public class TemplatePropertyIsRequiredException : TemplateException
	{
		public TemplatePropertyIsRequiredException(Template template, string propertyName)
			: base(string.Format("The '{0}' property of the template named '{1}' is required.", propertyName, template.Name))
		{
		}
	}
}
