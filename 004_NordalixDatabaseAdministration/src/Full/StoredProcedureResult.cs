using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents the result of a stored procedure call.
	/// </summary>
	public sealed class StoredProcedureResult
	{
		/// <summary>
		/// Gets the data returned from the stored procedure.
		/// </summary>
		public XElement Data { get; set; }

		/// <summary>
		/// Gets the return value of the stored procedure.
		/// </summary>
		public int ReturnValue { get; set; }

        Dictionary<string, object> _outputParameters = new Dictionary<string, object>();

        /// <summary>
        /// Gets the output parameters returned from the stored procedure.
        /// </summary>
        public Dictionary<string, object> OutputParameters
        {
            get { return _outputParameters; }
        }

		#region Creation

		/// <summary>
		/// Initializes a new instance of StoredProcedureResult class.
		/// </summary>
		internal StoredProcedureResult()
		{
		}

		/// <summary>
		/// Initializes a new instance of StoredProcedureResult class with
		/// parameters returned by a stored procedure call.
		/// </summary>
		/// <param name="xml">Xml returned by stored procedure call</param>
		/// <param name="data">Data returned by stored procedure call</param>
		internal StoredProcedureResult(string xml, string data)
		{
			var loadOptions = LoadOptions.None;

			var root = XElement.Parse(xml, loadOptions);
			ReturnValue = int.Parse(root.Attribute("returnvalue").Value, CultureInfo.InvariantCulture);
			foreach (var parameter in root.Elements("parameter"))
			{
				if (parameter.Attribute("output") != null && parameter.Attribute("output").Value == "1")
				{
					_outputParameters.Add(parameter.Attribute("name").Value, parameter.Attribute("value").Value);
				}
			}

			Data = XElement.Parse(data);
		}

		#endregion
	}
}
