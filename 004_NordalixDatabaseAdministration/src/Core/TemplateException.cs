/*
 * Base exception for template problems, with constructors taking a message, an inner exception, or
 * both.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// An generic exception base class for template related problems.
    /// </summary>
    public class TemplateException : Exception
    {
        public TemplateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Copies the inner exception's message. A null innerException throws
        /// NullReferenceException before the base constructor runs.
        /// </summary>
        public TemplateException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        public TemplateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
