/*
 * Base for schema items backed by an XML element, giving typed attribute reads with defaults.
 */
using System.Xml;

namespace Nordalix.Satsuma.Data.Pro
{
	public abstract class ItemBase : IItem
	{
		public Access Access
		{
			get
			{
				return (Access)this.GetAttribute("access", 0);
			}
		}

		public string DisplayName
		{
			get
			{
				// localname is used when present; otherwise name, or an empty string when neither
				// is set.
				return this.GetAttribute("localname", this.GetAttribute("name"));
			}
		}

		public string Name
		{
			get
			{
				return this.GetAttribute("name");
			}
		}

		protected abstract XmlElement Xml { get; }

		public string GetAttribute(string name)
		{
			return GetAttribute(name, string.Empty);
		}

		public string GetAttribute(string name, string defaultValue)
		{
			string result = string.Empty;

			if (Xml != null)
			{
				result = Xml.GetAttribute(name);
			}

			// XmlElement.GetAttribute returns an empty string for a missing attribute, so a
			// missing value and an empty one both give the default.
			if (string.IsNullOrEmpty(result))
			{
				result = defaultValue;
			}

			return result;
		}

		public int GetAttribute(string name, int defaultValue)
		{
			int result = defaultValue;

			if (Xml != null)
			{
				// A missing, empty or non-numeric value fails TryParse and gives the default, and
				// a null Xml gives the default too.
				if (!int.TryParse(Xml.GetAttribute(name), out result))
				{
					result = defaultValue;
				}
			}

			return result;
		}
	}
}
