using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when an individual database setting could not be saved.
    /// </summary>
    public class UpdateDatabaseSettingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UpdateDatabaseSettingException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public UpdateDatabaseSettingException(string name) :
            base(string.Format("Failed to update database setting '{0}'.", name))
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UpdateDatabaseSettingException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public UpdateDatabaseSettingException(string name, string value) :
            base(string.Format(
                "Failed to update database setting '{0}' with value '{1}'.",
                name, value))
        {

        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UpdateDatabaseSettingException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="innerException">The inner exception.</param>
        public UpdateDatabaseSettingException(string name, Exception innerException) :
            base(string.Format(
                "Failed to update database setting '{0}'.", name),
                innerException)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UpdateDatabaseSettingException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="innerException">The inner exception.</param>
        public UpdateDatabaseSettingException(string name, string value,
                                              Exception innerException) :
            base(string.Format(
                "Failed to update database setting '{0}' with value '{1}'.",
                name, value), innerException)

        {
            
        }
    }
}
