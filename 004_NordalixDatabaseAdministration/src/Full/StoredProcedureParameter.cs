/*
 * Holds one stored procedure parameter, built either from an XML definition, whose SQL data type
 * name sets the value type, or from code, where the type is given or inferred from the value. All
 * code constructors funnel into the five-argument one, defaulting to direction In and length 0,
 * and Xml turns the parameter back into a parameter element.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using ParameterDirection = Nordalix.Database.Ldc.ParameterDirection;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a parameter of a <see cref="StoredProcedure"/>.
	/// </summary>
	public sealed class StoredProcedureParameter
	{
		private string _valueType = string.Empty;

		/// <summary>
		/// Initializes a new instance of a <see cref="StoredProcedureParameter"/>.
		/// </summary>
		/// <param name="element">The parameter element.</param>
		internal StoredProcedureParameter(XElement element)
		{
			#region Preconditions

			if (element == null)
				throw new ArgumentException("element must be specified.");

			#endregion

			// Length defaults to 0 when absent, a non-zero out attribute makes the parameter
			// InOut, and an unsupported datatype throws.
			this.Name = element.GetAttributeValueString("name");
			this.Length = element.GetAttributeValueInt("length", 0);
			this.ValueType = GetValueTypeFromDataType(element.GetAttributeValueString("datatype"));
			this.Direction = element.GetAttributeValueInt("out", 0) == 0 ? ParameterDirection.In : ParameterDirection.InOut;
		}

		internal StoredProcedureParameter(string name, object value, VarEnum valueType)
			: this(name, value, valueType, ParameterDirection.In, 0)
		{
		}

		internal StoredProcedureParameter(string name, object value)
			: this(name, value, GetValueTypeFromValue(value), ParameterDirection.In, 0)
		{
		}

		internal StoredProcedureParameter(string name, object value, ParameterDirection direction)
			: this(name, value, GetValueTypeFromValue(value), direction, 0)
		{
		}

		internal StoredProcedureParameter(string name, object value, VarEnum valueType, int length)
			: this(name, value, valueType, ParameterDirection.In, length)
		{
		}

		internal StoredProcedureParameter(string name, object value, int length)
			: this(name, value, GetValueTypeFromValue(value), ParameterDirection.In, length)
		{
		}
		internal StoredProcedureParameter(string name, object value, ParameterDirection direction, int length)
			: this(name, value, GetValueTypeFromValue(value), direction, length)
		{
		}


		internal StoredProcedureParameter(string name, object value, VarEnum valueType, ParameterDirection direction, int length)
		{
			this.Name = name;
			this.ValueType = valueType;
			this.Value = value;
			this.Direction = direction;
			this.Length = length;
			// A bool is stored as 1 or 0 after ValueType is set, so a parameter built from the
			// value true ends with value 1 and inferred type VT_I2.
			if (value != null && (value).GetType() == typeof(bool))
			{
				this.Value = (bool)value ? 1 : 0;
			}
		}

		/// <summary>
		/// Indicates if the parameter is ingoing or outgoing, or both.
		/// </summary>
		public ParameterDirection Direction { get; set; }

		/// <summary>
		/// Gets the length of the parameter. May be <c>0</c>.
		/// </summary>
		public int Length { get; private set; }

		/// <summary>
		/// Gets the name of the parameter.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Gets the type of the value of the parameter.
		/// </summary>
		public VarEnum ValueType { get; private set; }

		/// <summary>
		/// Gets the XML for this stored procedure parameter.
		/// </summary>
		public System.Xml.Linq.XElement Xml
		{
			get
			{
				// A null value, which infers VT_NULL, is written as an empty string; other values
				// go through ToString, which follows the current culture for numbers and dates.
				XElement element = new XElement("parameter",
					new XAttribute("name", this.Name),
					new XAttribute("valuetype", ((int)this.ValueType).ToString()),
					new XAttribute("value", this.Value != null ? this.Value.ToString() : string.Empty));

				// length appears only when positive, and output="1" only for InOut; an In
				// parameter gets no direction attribute.
				if (this.Length > 0)
					element.Add(new XAttribute("length", this.Length));

				if (this.Direction == ParameterDirection.InOut)
					element.Add(new XAttribute("output", "1"));

				return element;
			}
		}

		/// <summary>
		/// Gets value type from data type.
		/// </summary>
		private VarEnum GetValueTypeFromDataType(string valueType)
		{
			// Names match case-insensitively, so NVARCHAR gives VT_BSTR; decimal maps to VT_R8,
			// and null or any other name throws ArgumentException.
			if (string.Compare(valueType, "int", true) == 0)
				return VarEnum.VT_I4;

			if (string.Compare(valueType, "float", true) == 0)
				return VarEnum.VT_R8;

			if (string.Compare(valueType, "decimal", true) == 0)
				return VarEnum.VT_R8;

			if (string.Compare(valueType, "datetime", true) == 0)
				return VarEnum.VT_DATE;

			if (string.Compare(valueType, "bit", true) == 0)
				return VarEnum.VT_BOOL;

			if (string.Compare(valueType, "nvarchar", true) == 0)
				return VarEnum.VT_BSTR;

			if (string.Compare(valueType, "sql_variant", true) == 0)
				return VarEnum.VT_VARIANT;

			throw new System.ArgumentException("Unsupported data type.", "value");
		}

		/// <summary>
		/// Maps a specified <paramref name="value"/> to the corresponding <see cref="VarEnum"/>
		/// value.
		/// </summary>
		/// <param name="value">A value.</param>
		private static VarEnum GetValueTypeFromValue(object value)
		{
			// Matching is by exact type, so an enum value or any unlisted type throws; Int64 maps
			// to VT_I8, Boolean maps to VT_I2 like Int16, and VT_VARIANT fits only a
			// plain object instance.
			if (value == null)
				return VarEnum.VT_NULL;

			Type type = value.GetType();

			if (type == typeof(Int32))
				return VarEnum.VT_I4;

			if (type == typeof(Int64))
				return VarEnum.VT_I8;

			if (type == typeof(Int16) ||
				type == typeof(Boolean))
				return VarEnum.VT_I2;

			if (type == typeof(Single))
				return VarEnum.VT_R4;

			if (type == typeof(Double))
				return VarEnum.VT_R8;

			if (type == typeof(Decimal))
				return VarEnum.VT_DECIMAL;

			if (type == typeof(DateTime))
				return VarEnum.VT_DATE;

			if (type == typeof(Byte))
				return VarEnum.VT_UI1;

			if (type == typeof(String))
				return VarEnum.VT_BSTR;

			if (value.GetType() == typeof(object))
				return VarEnum.VT_VARIANT;

			throw new System.ArgumentException("Unsupported value type.", "value");
		}

	}

}
