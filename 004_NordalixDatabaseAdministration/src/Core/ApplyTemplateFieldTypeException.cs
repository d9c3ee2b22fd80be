/*
 * Exception raised when a template is applied to a field of a type the template does not support;
 * the message gives both field types by their Name.
 */
using Nordalix.Database.Administration.Core.Meta;

namespace Nordalix.Database.Administration.Core
{
	public class ApplyTemplateFieldTypeException : TemplateException
	{
		public ApplyTemplateFieldTypeException(string templateName, string fieldName, FieldType fieldType, FieldType expectedFieldType)
			: base(string.Format("Cannot apply the template '{0}' on the field '{1}' because field types does not match. Field type of the template is '{2}' but only '{3}' is supported.", templateName, fieldName, fieldType.Name, expectedFieldType.Name))
		{
		}
	}
}
