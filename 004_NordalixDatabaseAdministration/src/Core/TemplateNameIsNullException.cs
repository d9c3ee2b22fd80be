/*
 * Exception with a fixed message, raised by TemplateCollection when a template's name is blank.
 */
namespace Nordalix.Database.Administration.Core
{
	public class TemplateNameIsNullException : TemplateException
	{
		public TemplateNameIsNullException()
			: base("A template must have a name specified.")
		{
		}
	}
}
