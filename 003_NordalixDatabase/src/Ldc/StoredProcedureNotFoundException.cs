/*
 * Defines an exception that carries a stored procedure name alongside the standard message and
 * inner exception.
 */
using System;

namespace Nordalix.Database.Ldc
{
	[Serializable]
	public class StoredProcedureNotFoundException : Exception
	{
		public string ProcedureName { get; set; }

		/// <summary>
		/// The message stays at the default from Exception's parameterless constructor; only the
		/// procedure name is stored.
		/// </summary>
		public StoredProcedureNotFoundException(string procedureName)
		{
			this.ProcedureName = procedureName;
		}

		public StoredProcedureNotFoundException(string procedureName, string message)
			: base(message)
		{
			this.ProcedureName = procedureName;
		}

		public StoredProcedureNotFoundException(string procedureName, string message, Exception inner)
			: base(message, inner)
		{
			this.ProcedureName = procedureName;
		}
	}
}
