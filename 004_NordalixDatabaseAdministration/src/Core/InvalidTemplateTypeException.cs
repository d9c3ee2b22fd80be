/*
 * Exception for a template of the wrong kind; both constructors build the message from Type.Name,
 * and the second also gives the template's Name.
 */
using System;

using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Core
{
	public class InvalidTemplateTypeException : TemplateException
	{
		public InvalidTemplateTypeException(Type type, Type expectedType)
			: base(string.Format("The template is of type '{0}' but a template of type '{1}' is required.", type.Name, expectedType.Name))
		{
		}

		/// <summary>
		/// template.GetType() reports the actual runtime class, so a derived template shows its own
		/// type name.
		/// </summary>
		public InvalidTemplateTypeException(Template template, Type expectedType)
			: base(string.Format("The template '{0}' is of type '{1}' but a template of '{2}' is required.", template.Name, template.GetType().Name, expectedType.Name))
		{
		}
	}
}
