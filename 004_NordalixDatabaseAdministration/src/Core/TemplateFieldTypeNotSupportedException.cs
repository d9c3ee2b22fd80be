/*
 * Exception for a template that defines a field template for a field type it cannot handle; the
 * field type arrives as text.
 */
namespace Nordalix.Database.Administration.Core
{
	public class TemplateFieldTypeNotSupportedException : TemplateException
	{
		public TemplateFieldTypeNotSupportedException(string templateName, string fieldType)
			: base(string.Format("The '{0}' template specifies a field template for the unsupported field type '{1}'.", templateName, fieldType))
		{
		}
	}
}
