/*
 * An exception that carries a database name along with an optional message and inner exception;
 * each constructor stores the given name in DatabaseName.
 */
using System;

namespace Nordalix.Database.Ldc {
    internal class DatabaseNotFoundException : Exception {
        public string DatabaseName { get; set; }

        /// <summary>
        /// With no message passed, the base Exception supplies its default message.
        /// </summary>
        public DatabaseNotFoundException(string databaseName) {
            DatabaseName = databaseName;
        }

        public DatabaseNotFoundException(string databaseName, string message) : base(message) {
            DatabaseName = databaseName;
        }

        public DatabaseNotFoundException(string databaseName, string message, Exception innerException) : base(message, innerException) {
            DatabaseName = databaseName;
        }
    }
}
