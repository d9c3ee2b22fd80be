using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Nordalix.Database.Ldc {
    /// <summary>
    /// Represents a collection of parameters used in stored procedures.
    /// </summary>
    public sealed class ProcedureParameterCollection : IEnumerable<ProcedureParameter> {
        private Dictionary<string, ProcedureParameter> _parameters = new Dictionary<string, ProcedureParameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureParameterCollection"/> class.
        /// </summary>
        internal ProcedureParameterCollection() { }

        /// <summary>
        /// Adds an input parameter to the collection. The type of the parameter is automatically inferred from the VarType of the value.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <remarks>This method only adds parameters where the Direction equals <see cref="ParameterDirection.Input"/>.</remarks>
        public void Add(string name, object value) {
            _parameters.Add(name, new ProcedureParameter(name, value));
        }

        /// <summary>
        /// Adds a parameter with the specified direction to the collection.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="direction">Parameter direction.</param>
        public void Add(string name, object value, ParameterDirection direction) {
            _parameters.Add(name, new ProcedureParameter(name, value, direction));
        }

        /// <summary>
        /// Adds an input parameter to the collection explicitly setting its type.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="type">Parameter type.</param>
        /// <remarks>This method only adds parameters where the Direction equals <see cref="ParameterDirection.Input"/>.</remarks>
        public void Add(string name, object value, VarEnum type) {
            _parameters.Add(name, new ProcedureParameter(name, value, type));
        }

        /// <summary>
        /// Adds a parameter to the collection explicitly setting its type.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="type">Parameter type.</param>
        /// <param name="direction">Parameter direction.</param>
        public void Add(string name, object value, VarEnum type, ParameterDirection direction) {
            _parameters.Add(name, new ProcedureParameter(name, value, type, direction));
        }

        public void Remove(string name) {
            _parameters.Remove(name);			  
        }
        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _parameters.Values.GetEnumerator();
        }

        public IEnumerator<ProcedureParameter> GetEnumerator() {
            return _parameters.Values.GetEnumerator();
        }
        #endregion
    }
}
