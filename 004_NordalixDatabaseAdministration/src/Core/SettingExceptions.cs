/*
 * Settings errors: SettingException joins an outer and an inner message with a newline the way
 * field exceptions do, and SettingIsNotWriteableException names a read-only setting.
 */
namespace Nordalix.Database.Administration.Core
{
    using System;

    public class SettingException : Exception
    {
        public SettingException(string message)
            : base (message)
        {
        }

        /// <summary>
        /// A null innerException throws NullReferenceException, because its Message is read before
        /// the base call.
        /// </summary>
        public SettingException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        public SettingException(string message, Exception innerException) 
            : base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
        {
        }    
    }

    public class SettingIsNotWriteableException : SettingException
    {
        public SettingIsNotWriteableException(string name)
            : base(string.Format("The '{0}' setting is read-only and cannot be modified.", name))
        {
        }
    }
}
