// Stands in for the data component's procedure runner (ProgId LDC.DatabaseAccess): runs a named stored procedure of a
// database of the state (see Procedures) and hands back its data as one XML root, its output values and return value.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.DatabaseAccess")]
    public class DatabaseAccess : ComponentObject
    {
        private readonly ValueMap _input = new ValueMap();
        private readonly ValueMap _output = new ValueMap();

        public string Database { get; set; }

        public string Procedure { get; set; }

        /// <summary>An ldcDatasetFormatEnum or its int; the stand-in hands out XML only.</summary>
        public object DatasetFormat { get; set; }

        public int ReturnValue { get; private set; }

        /// <summary>Input values by parameter name (indexed, as late-bound callers use it).</summary>
        public ValueMap InputValue
        {
            get { return _input; }
        }

        /// <summary>Output values by parameter name, after <see cref="ExecuteProcedure"/>.</summary>
        public ValueMap OutputValue
        {
            get { return _output; }
        }

        public void setInputValue(string name, object value)
        {
            _input[name] = value;
        }

        public object getOutputValue(string name)
        {
            return _output[name];
        }

        /// <summary>Runs <see cref="Procedure"/> in <see cref="Database"/>; an unknown name fails as a missing SQL procedure does.</summary>
        public string ExecuteProcedure()
        {
            var call = new ProcedureCall(_input.Values);
            string data = Procedures.Execute(Database, Procedure, call).ToString();
            _output.Values.Clear();
            foreach (KeyValuePair<string, object> value in call.Values)
            {
                _output[value.Key] = value.Value;
            }

            ReturnValue = call.ReturnValue;
            return data;
        }
    }

    /// <summary>Values by parameter name, case-insensitive.</summary>
    public sealed class ValueMap
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get
            {
                object value;
                return Values.TryGetValue(name, out value) ? value : null;
            }
            set { Values[name] = value; }
        }
    }
}
