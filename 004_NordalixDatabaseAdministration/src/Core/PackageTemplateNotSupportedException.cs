/*
 * Exception for a package template that cannot be used; TemplateCollection throws it when a
 * package lists anything but field templates.
 */
namespace Nordalix.Database.Administration.Core
{
	public class PackageTemplateNotSupportedException : TemplateException
	{
		public PackageTemplateNotSupportedException(string message) 
			: base(string.Format("The package template is not supported. {0}", message))
		{
		}
	}
}
