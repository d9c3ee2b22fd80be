/*
 * Exception for malformed template XML; the caller's detail text follows a fixed prefix.
 */
namespace Nordalix.Database.Administration.Core
{
	public class InvalidTemplateXmlException : TemplateException
	{
		public InvalidTemplateXmlException(string message)
			: base(string.Format("The xml of the template is invalid. {0}", message))
		{
		}
	}
}
