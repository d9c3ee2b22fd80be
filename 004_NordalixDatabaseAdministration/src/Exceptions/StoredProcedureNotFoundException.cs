/*
 * Carries the name of a stored procedure in ProcedureName, together with an optional message and
 * inner exception.
 */
using System;

namespace Nordalix.Database.Administration.Exceptions
{
    [Serializable]
    public class StoredProcedureNotFoundException : Exception
    {
        public string ProcedureName { get; set; }

        /// <summary>
        /// The message is left to the base Exception default.
        /// </summary>
        public StoredProcedureNotFoundException(string procedureName)
            : base()
        {
            ProcedureName = procedureName;
        }

        public StoredProcedureNotFoundException(string procedureName, string message)
            : base(message)
        {
            ProcedureName = procedureName;
        }

        public StoredProcedureNotFoundException(string procedureName, string message,
                                                Exception inner)
            : base(message, inner)
        {
            ProcedureName = procedureName;
        }
    }
}
