using System;
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Nordalix.Database.Ldc {
    /// <summary>
    /// Represent a parameter to a STOREDPROCEDURE in a LDC database.
    /// </summary>
    public sealed class ProcedureParameter {

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>The name of the parameter.</value>
        public string Name {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        /// <value>The value of the parameter.</value>
        public object Value {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the parameter's value.
        /// </summary>
        /// <value>The type of the parameter's value.</value>
        public VarEnum DataType {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the direction of the parameter.
        /// </summary>
        /// <value>The direction of the parameter.</value>
        public ParameterDirection Direction {
            get;
            set;
        }

        private static VarEnum GetVarType(object value)
        {
            if (value == null) {
                return VarEnum.VT_NULL;
            } else if (value.GetType() == typeof(int)) {
                return VarEnum.VT_I4;
            } else if (value.GetType() == typeof(long)) {
                return VarEnum.VT_I8;
            } else if (value.GetType() == typeof(float)) {
                return VarEnum.VT_R4;
            } else if (value.GetType() == typeof(double)) {
                return VarEnum.VT_R8;
            } else if (value.GetType() == typeof(decimal)) {
                return VarEnum.VT_DECIMAL;
            } else if (value.GetType() == typeof(DateTime)) {
                return VarEnum.VT_DATE;
            } else if (value.GetType() == typeof(bool)) {
                return VarEnum.VT_BOOL;
            } else if (value.GetType() == typeof(byte)) {
                return VarEnum.VT_UI1;
            } else if (value.GetType() == typeof(string)) {
                return VarEnum.VT_BSTR;
            } else if (value.GetType() == typeof(Object)) {
                return VarEnum.VT_VARIANT;
            } else {
                throw new ArgumentException("Unsupported data type.", "value");
            }
        }

        internal ProcedureParameter(string name,
                                    object value,
                                    VarEnum dataType,
                                    ParameterDirection direction)
        {
            Name = name;
            DataType = dataType;
            Direction = direction;
            if (DataType == VarEnum.VT_BOOL && value != null) {
                Value = ((bool)value) ? "-1" : "0";
            } else {
                Value = value;
            }
        }

        internal ProcedureParameter(string name,
                                    object value,
                                    VarEnum dataType)
            : this(name, value, dataType, ParameterDirection.In)
        { }

        internal ProcedureParameter(string name,
                                    object value)
            : this(name, value, GetVarType(value), ParameterDirection.In)
        { }

        internal ProcedureParameter(string name,
                                    object value,
                                    ParameterDirection direction)
            : this(name, value, GetVarType(value), direction)
        { }

        /// <summary>
        /// Performs an explicit conversion from LDC.ProcedureParameter to
        /// System.Xml.Linq.XElement.
        /// </summary>
        /// <param name="parameter">The parameter to convert to XML.</param>
        /// <returns>The result of the conversion.</returns>
        public static explicit operator XElement(ProcedureParameter parameter)
        {
            return new XElement(
                "parameter",
                new XAttribute("name", parameter.Name),
                new XAttribute("value",
                               (parameter.Value == null)
                                   ? string.Empty
                                   : parameter.Value.ToString()),
                new XAttribute("valuetype",
                               ((int)parameter.DataType).ToString(
                                   CultureInfo.InvariantCulture)),
                new XAttribute(
                    "output",
                    ((parameter.Direction == ParameterDirection.InOut)
                        ? "1" : "0"))
            );
        }

        /// <summary>
        /// Returns a special xml element representing the procedure parameter.
        /// The result can be passed to the LDCQuery to execute STOREDPROCEDUREs.
        /// </summary>
        /// <returns>
        /// A string that represents the current procedure parameter.
        /// </returns>
        public override string ToString()
        {
            return ((XElement)this).ToString(SaveOptions.DisableFormatting);
        }
    }
}
