using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Exceptions;
using ParameterDirection = Nordalix.Database.Ldc.ParameterDirection;
using Nordalix.LDC.Interop;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a stored procedure
	/// </summary>
	public sealed class StoredProcedure
	{
		private StoredProcedureParameterCollection _parameters;

		private string _name = string.Empty;

		/// <summary>
		/// Initialises a new instance of the StoredProcedure class.
		/// </summary>
		/// <param name="server">The database server.</param>
		/// <param name="database">The database the stored procedure resides in.</param>
		/// <param name="procedureName">The stored procedure name.</param>
		public StoredProcedure(string server, string database, string procedureName)
		{
			if (string.IsNullOrWhiteSpace(server))
			{
				throw new ArgumentException("server must be specified.");
			}

			if (string.IsNullOrWhiteSpace(database))
			{
				throw new ArgumentException("database must be specified.");
			}

			this.Server = server;
			this.Database = database;
			Name = procedureName;
		}

		/// <summary>
		/// Initialises a new instance of the StoredProcedure class.
		/// </summary>
		/// <param name="database">The database the stored procedure resides in.</param>
		/// <param name="procedureName">The stored procedure name.</param>
		public StoredProcedure(Database database, string procedureName)
		{
			if (database == null)
			{
				throw new ArgumentException("database must be specified.");
			}

			this.Server = database.Server;
			this.Database = database.Name;
			Name = procedureName;
		}

		internal StoredProcedure(Database database, XElement element)
		{
			if (database == null)
			{
				throw new ArgumentException("database must be specified.");
			}

			if (element == null)
			{
				throw new ArgumentException("element must be specified.");
			}

			this.Server = database.Server;
			this.Database = database.Name;
			this.Element = element;
			Timestamp = element.GetAttributeValueString("timestamp");
			Log = false;
			Timeout = 0;
			this._name = element.GetAttributeValueString("name");
		}

		/// <summary>
		/// Gets the database the stored procedure resides in.
		/// </summary>
		public string Database { get; private set; }

		internal XElement Element { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the stored procedure is a system stored procedure.
		/// </summary>
		/// <remarks>
		/// Restrictions on system stored procs are for example:
		/// - No changes to the timestamp is possible.
		/// - An attempt to edit will throw an error, use Duplicate method to create editable 
		///   copy.
		/// - Name cannot be changed.
		/// </remarks>
		public bool IsSystem
		{
			get
			{
				return (this.Element != null);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the stored procedure should be logged or not.
		/// </summary>
		public bool Log { get; set; }

		/// <summary>
		/// Gets or sets the stored procedure name.
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if (this.IsSystem)
				{
					throw new Exception("The name can not be modified for system stored procedures.");
				}

				if (string.Compare(this._name, value, true) != 0)
				{
					this._name = value;

					// The name of the procedure changed, so we need to refresh the
					// parameter collection since it is now invalid.
					this._parameters = null;
				}
			}
		}

		/// <summary>
		/// Gets the parameters associated with this stored procedure.
		/// </summary>
		public StoredProcedureParameterCollection Parameters
		{
			get
			{
				if (this._parameters == null)
				{
					this._parameters = new StoredProcedureParameterCollection(this);
				}

				return this._parameters;
			}
		}

		/// <summary>
		/// Gets the server that the database the stored procedure resides in.
		/// </summary>
		public string Server { get; private set; }

		/// <summary>
		/// Gets or sets the execution timeout, in seconds.
		/// </summary>
		/// <remarks>Set to zero to not use a timeout period (wait indefinetely).</remarks>
		public int Timeout { get; set; }

		/// <summary>
		/// Gets the stored procedure timestamp.
		/// </summary>
		public string Timestamp { get; private set; }

		/// <summary>
		/// Gets the XML representation of this stored procedure.
		/// </summary>
		public XElement Xml
		{
			get
			{
				if (this.Element != null)
				{
					return this.Element;
				}

				// The source procedure must have changed since we have a local element
				// model of it, so we'll convert that to XML and return it.
				// Note that we use the Properties of this class to fill out the values
				// of the element.
				XElement result =
					new XElement(
						"procedure",
						new XAttribute("name", this.Name),
						new XAttribute("log", (this.Log ? 1 : 0)),
						new XAttribute("timeout", (this.Timeout))
						);

				if (string.IsNullOrWhiteSpace(this.Timestamp) == false)
				{
					result.Add(new XAttribute("timestamp", (this.Timestamp ?? string.Empty)));
				}

				if (this.Parameters.Count > 0)
				{
					result.Add(this.Parameters.Xml);
				}

				return result;
			}
		}

		/// <summary>
		/// Executes this stored procedure using the provided parameters.
		/// </summary>
		/// <param name="async">Not used; the stored procedure is always executed synchronously.</param>
		/// <returns>A StoredProcedureResult instance if successful.</returns>
		public StoredProcedureResult Execute(bool async = false)
		{
			Nordalix.Data.Components.Wrapper.DataUpdate update = null;
			Nordalix.Data.Components.Wrapper.DatabaseAccess access = null;
			StoredProcedureResult result = null;

			if (this.IsSystem == false && string.IsNullOrWhiteSpace(this.Name))
			{
				throw new Exception("The stored procedure to execute must be specified.");
			}

			try
			{
				access = new Nordalix.Data.Components.Wrapper.DatabaseAccess();
				access.Server = this.Server;
				access.Database = this.Database;
				access.DatasetFormat = ldcDatasetFormatEnum.ldcDatasetFormatEnum_XML;
				access.Procedure = this.Name;

				foreach (StoredProcedureParameter parameter in this.Parameters)
				{
					access.setInputValue(parameter.Name, parameter.Value);
				}

				string data = access.ExecuteProcedure();
				result = new StoredProcedureResult();
				result.Data = XElement.Parse(data);

				foreach (StoredProcedureParameter parameter in this.Parameters)
				{
					if (parameter.Direction == ParameterDirection.InOut)
					{
						result
							.OutputParameters
							.Add(
								parameter.Name,
								access.getOutputValue(parameter.Name));
					}
				}

				result.ReturnValue = access.ReturnValue;
			}
			catch (COMException exception)
			{
				if (exception.ErrorCode == -2147217887)
				{
					if (exception.Message.StartsWith("Could not find stored procedure"))
					{
						throw new StoredProcedureNotFoundException(this.Name);
					}
					else
					{
						throw new StoredProcedureExecutionException(this.Name, exception.Message);
					}
				}
				else
				{
					throw new StoredProcedureExecutionException(this.Name, exception.Message);
				}
			}
			finally
			{
				if (update != null)
				{
					update.Destroy();
				}

				if (access != null)
				{
					access.Destroy();
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the name of this stored procedure.
		/// </summary>
		/// <returns>This stored procedure name.</returns>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
