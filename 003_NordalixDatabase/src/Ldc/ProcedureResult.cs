using System;
using Nordalix.Database;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace Nordalix.Database.Ldc
{
    /// <summary>
    /// Represent the result of a stored procedure.
    /// </summary>
    public sealed class ProcedureResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureResult"/> class.
        /// </summary>
        internal ProcedureResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureResult"/> class,
        /// with a specific result xml and data.
        /// </summary>
        /// <param name="xml">the xml the parameters in the result will be extracted from.</param>
        /// <param name="data">the data in the result.</param>
        internal ProcedureResult(string xml, string data)
        {
            var x = System.Xml.Linq.XElement.Parse(xml);

            this.ReturnValue = int.Parse(x.Attribute("returnvalue").Value, CultureInfo.InvariantCulture);

            foreach (var p in x.Elements("parameter"))
            {
                if (p.Attribute("output") != null && p.Attribute("output").Value == "1")
                {
                    this._outputParameters.Add(p.Attribute("name").Value, p.Attribute("value").Value);
                }
            }

            this.Data = System.Xml.Linq.XElement.Parse(data);
        }

        /// <summary>
        /// Gets or sets the data returned by the procedure.
        /// </summary>
        /// <value>The result data as XML.</value>
        /// <remarks>In some cases is the Data property empty, this depends on how the procedure is built.
        /// To check if the procedure has returned any data use the Exist method on the Data.
        /// </remarks>
        public XElement Data
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the return value from the procedure.
        /// </summary>
        /// <value>A integer.</value>
        public int ReturnValue
        {
            get; set;
        }

        /// <summary>
        /// Dictionary to hold the parameters marked with output="1" from the procedure.
        /// </summary>
        private Dictionary<string, object> _outputParameters = new Dictionary<string, object>();

        /// <summary>
        /// Gets the output parameters from the procedure. 
        /// Only parameters marked with output="1" in the Procedures definition is added to the result.
        /// </summary>
        /// <value>Dictionary with parameter values.</value>
        public Dictionary<string, object> OutputParameters
        {
            get
            {
                return this._outputParameters;
            }
        }
    }
}
