namespace Nordalix.Database.Ldc
{
    using System.Runtime.InteropServices;
    using System.Xml.Linq;

    /// <summary>
    /// Represents a stored procedure in the database. Allows access
    /// to the procedure, its results and parameters.
    /// </summary>
    public sealed class StoredProcedure
    {
        private string _databaseName;

        /// <summary>
        /// Holds the name of the database server that the
        /// stored procedure resides on.
        /// </summary>
        /// <remarks>
        /// Can be <see langword="null" />, in which case the default
        /// database server of the current database connection is used.
        /// </remarks>
        private string _serverName;
        private ProcedureParameterCollection _parameters;

        /// <summary>
        /// Gets or sets the name of the stored procedure in the database.
        /// </summary>
        /// <value>
        /// The name of the stored procedure in the database.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the parameters of the stored procedure.
        /// </summary>
        /// <value>A collection of the parameters for the stored procedure.</value>
        /// <remarks>
        /// <para>
        /// The pattern with the internal var declaration may look strange at a
        /// first glance, but the reason this is done is because of how the
        /// property editor in Visual Studio populates the
        /// <see cref="ProcedureParameterCollection"/> control's
        /// <see cref="ProcedureParameter"/> children elements.
        /// The property editor will try to set the variable directly, instead of
        /// the property (this I don't really understand, all other collections it
        /// works just fine), and never uses the <see cref="ProcedureParameterCollection.Item"/>
        /// property. So we lazy initialize the variable so that the Property Editor gets
        /// a variable to write to.
        /// </para>
        /// </remarks>
        public ProcedureParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new ProcedureParameterCollection();
                }

                return _parameters;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedure"/> class
        /// on the current database server.
        /// </summary>
        /// <param name="databaseName">The name of the database that the stored procedure
        /// should be executed in.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        public StoredProcedure(string databaseName, string procedureName)
            : this(null, databaseName, procedureName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedure"/> class.
        /// </summary>
        /// <param name="serverName">
        /// The name of the server that the stored procedure resides on.
        /// </param>
        /// <param name="databaseName">The name of the database that the stored procedure
        /// should be executed in.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        public StoredProcedure(string serverName, string databaseName, string procedureName)
        {
            this._serverName = serverName;
            this._databaseName = databaseName;
            this.Name = procedureName;
        }

        /// <summary>
        /// Executes the stored procedure on the server.
        /// </summary>
        /// <remarks>
        /// This method can be quite slow, as it passes calls over several layers.
        /// Amongst others it goes from this method, through COM-interop into LDC
        /// which parses the XML and sends that to a SQL server who creates a
        /// SQL connection, executes the stored procedure and then returns the
        /// result back to LDC which then converts it to a stored procedure result
        /// and passes that back to us :)
        /// </remarks>
        public ProcedureResult Execute()
        {
            dynamic databaseAccess = null;
            ProcedureResult result = null;

            try
            {
                // Create database access object on specified server, or if no
                // server is specified, use the current primary
                databaseAccess = LdcInterop.CreateObject("LDC.DatabaseAccess", this._serverName);

                // Specify that we want to use the specified database
                databaseAccess.Database = this._databaseName;

                // Output format: XML structure within the recordset
                databaseAccess.DatasetFormat = 2;

                // set name of QP in DatabaseAccess object
                databaseAccess.Procedure = this.Name;

                // Set values for the input/ouput parameters
                foreach (ProcedureParameter parameter in this.Parameters)
                {
                    databaseAccess.InputValue[parameter.Name] = parameter.Value;
                }

                dynamic result_data = databaseAccess.ExecuteProcedure();

                result = new ProcedureResult();
                result.Data = XElement.Parse(result_data);

                // Retrieve each outcome value for the ByRef parameters
                foreach (ProcedureParameter parameter in this.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.InOut)
                    {
                        result.OutputParameters.Add(parameter.Name, databaseAccess.OutputValue[parameter.Name]);
                    }
                }

                result.ReturnValue = databaseAccess.ReturnValue;
            }
            // we want to do this check here 'cause the exception thrown is always
            // the same (-2147467259, "Unspecified error"), but have different
            // error messages. Can we rely on the content of the error message
            // and not just the number? probably :) but we still want to bubble
            // up other cases.
            catch (COMException comEx)
            {
                switch (comEx.ErrorCode)
                {
                    case -2147217887:
                        if (comEx.Message.StartsWith("Could not find stored procedure"))
                        {
                            throw new StoredProcedureNotFoundException(this.Name);
                        }

                        goto default;

                    case -2130492517:
                        throw new DatabaseNotFoundException(this._databaseName);

                    default:
                        throw new StoredProcedureExecutionException(this.Name, "Error executing stored procedure.", comEx);
                }
            }
            finally
            {
                if (databaseAccess != null && Marshal.IsComObject(databaseAccess))
                {
                    Marshal.FinalReleaseComObject(databaseAccess);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="StoredProcedure"/>.
        /// </summary>
        /// <remarks>The value returned is simply the <see cref="Name"/>
        /// of the current instance</remarks>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="StoredProcedure"/>.</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
