using System;

namespace Nordalix.Database.Ldc {
    /// <summary>
    /// Exception thrown when a
    /// STOREDPROCEDURE doesn't execute as expected.
    /// </summary>
    [System.Serializable]
    public class StoredProcedureExecutionException : Exception {
        /// <summary>
        /// Gets or sets the procedure name.
        /// </summary>
        /// <value>The procedure's name.</value>
        public string ProcedureName {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// StoredProcedureExecutionException class.
        /// </summary>
        /// <param name="procedureName">The procedure's name.</param>
        public StoredProcedureExecutionException(string procedureName)
        {
            ProcedureName = procedureName;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// StoredProcedureExecutionException class.
        /// </summary>
        /// <param name="procedureName">The procedure's name.</param>
        /// <param name="message">The message of the exception.</param>
        public StoredProcedureExecutionException(string procedureName,
                                                 string message)
            : base(message)
        {
            ProcedureName = procedureName;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// StoredProcedureExecutionException class.
        /// </summary>
        /// <param name="procedureName">The procedure's name.</param>
        /// <param name="message">The message of the exception.</param>
        /// <param name="inner">An inner exception.</param>
        public StoredProcedureExecutionException(string procedureName,
                                                 string message,
                                                 Exception inner)
            : base(message, inner)
        {
            ProcedureName = procedureName;
        }
    }
}
