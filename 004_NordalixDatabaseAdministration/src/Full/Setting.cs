using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Lookup setting
	/// </summary>
	public class Setting
	{
		/// <summary>
		/// Initializes a new instance of the Setting class.
		/// </summary>
		/// <param name="element">An xml element describing the setting.</param>
		public Setting(XElement element)
		{
			if (element == null)
			{
				throw new ArgumentRequiredException("element");
			}

			this.Element = element;

			this.Name = element.GetAttributeValueString("name");
			this.IsWriteable = element.GetAttributeValueInt("readonly", 0) == 0;
			this._value = element.GetAttributeValueString("value");
		}

		private XElement Element { get; set; }
		private string _value = string.Empty;

		/// <summary>
		/// Gets whether the system setting was modified or not.
		/// </summary>
		public bool IsModified
		{
			get
			{
				var res = string.Compare(this.Value, Element.GetAttributeValueString("value"), false);
				return res != 0;
			}
		}

		/// <summary>
		/// Gets whether a system setting is writeable or not.
		/// </summary>
		public bool IsWriteable
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name of the system setting.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the value of the system setting.
		/// </summary>
		public string Value
		{
			get
			{
				return this._value;
			}

			set
			{
				if (!this.IsWriteable)
				{
					throw new SettingIsNotWriteableException(this.Name);
				}

				this._value = value;
			}
		}

		/// <summary>
		/// Returns a xml element representing the object's state.
		/// </summary>
		public XElement Xml
		{
			get
			{
				return new XElement("setting", new XAttribute("name", this.Name), new XAttribute("value", this.Value));
			}
		}
	}
}
