/*
 * Exception for a template whose name matches an existing one; TemplateCollection.AddTemplate
 * raises it.
 */
namespace Nordalix.Database.Administration.Core
{
	public class TemplateAlreadyExistsException : TemplateException
	{
		public TemplateAlreadyExistsException(string name)
			: base(string.Format("A template named '{0}' already exists.", name))
		{
		}
	}
}
