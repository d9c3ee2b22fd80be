using Nordalix.Database.Administration.Core;

using System;

namespace Nordalix.Database.Administration.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a stored procedure fails its execution.
    /// </summary>
    [Serializable()]
    public class StoredProcedureExecutionException : Exception
    {
        /// <summary>
        /// Gets or sets the name of the stored procedure that failed.
        /// </summary>
        public string ProcedureName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedureExecutionException"/> class.
        /// </summary>
        /// <param name="procedureName">Name of the procedure.</param>
        public StoredProcedureExecutionException(string procedureName) : base()
        {
            ProcedureName = procedureName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedureExecutionException"/> class.
        /// </summary>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="message">The message.</param>
        public StoredProcedureExecutionException(string procedureName, string message) : base(message)
        {
            ProcedureName = procedureName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedureExecutionException"/> class.
        /// </summary>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public StoredProcedureExecutionException(string procedureName, string message, Exception inner) : base(message, inner)
        {
            ProcedureName = procedureName;
        }
    }
}
