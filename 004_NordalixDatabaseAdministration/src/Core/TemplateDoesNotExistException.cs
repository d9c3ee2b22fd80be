/*
 * Exception for a template name that matches no template; TemplateCollection throws it for an
 * unresolved nameref.
 */
namespace Nordalix.Database.Administration.Core
{
	public class TemplateDoesNotExistException : TemplateException
	{
		public TemplateDoesNotExistException(string key)
			: base(string.Format("There is not template named '{0}'.", key))
		{
		}
	}
}
