/*
 * Exception for template kinds that cannot be handled: one constructor takes a Type, the other
 * takes an item type as text, such as an unknown XML element name in TemplateCollection.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
	public class TemplateTypeIsNotSupportedException : TemplateException
	{
		public TemplateTypeIsNotSupportedException(Type type)
			: base(string.Format("Templates of type '{0}' is not supported.", type.Name))
		{
		}

		public TemplateTypeIsNotSupportedException(string itemType)
			: base(string.Format("Templates are not supported for items of type '{0}'.", itemType))
		{
		}
	}
}
