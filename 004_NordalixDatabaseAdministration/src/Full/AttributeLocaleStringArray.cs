namespace Nordalix.Database.Administration.Full
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Meta;
    using Nordalix.Database.Administration.Core.Templates;
    using Nordalix.Database.Administration.Core.Utils;
    using Nordalix.Database.Administration.Simple;

    /// <summary>
    /// Represents a locale string array attribute.
    /// </summary>
    public class AttributeLocaleStringArray : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeLocaleStringArray"/> class.
        /// </summary>
        /// <param name="owner">The owner of the attribute.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="value">The value as an XAttribute instance.</param>
        internal AttributeLocaleStringArray(AttributedItem owner, AttributeMetadata metadata, XAttribute value)
            : base(owner, metadata)
        {
            LocaleString[] strings = this.CreateArray(value != null ? value.Value : null, false);

            if (strings != null)
            {
                this.RegisterParentAttribute(strings);
            }

            this._value = strings;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.
        /// </value>
        public override object Value
        {
            get
            {
                LocaleString[] strings = this._value as LocaleString[];
                if (strings == null)
                {
                    return new LocaleString[0];
                }

                return strings;
            }

            set
            {
                this.ValidateBeforeChange(value);

                LocaleString[] strings = this.CreateArray(value, true);

                if (!this.AreArraysEqual(strings, this._value as LocaleString[]))
                {
                    this.UnregisterParentAttribute(this._value as LocaleString[]);

                    this._value = strings;

                    this.IsDirty = true;

                    if (this._value != null)
                    {
                        this.RegisterParentAttribute(this._value as LocaleString[]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        /// <param name="template">The template.</param>
        internal override void ApplyTemplate(TemplateAttribute template)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            this.Value = template.Value;
        }

        /// <summary>
        /// Validates two arrays for equality. Two arrays are equal if it contains the same references, in any order.
        /// </summary>
        /// <param name="a">The first array.</param>
        /// <param name="b">The second array.</param>
        /// <returns>True if the arrays are equal, otherwise false.</returns>
        private bool AreArraysEqual(LocaleString[] a, LocaleString[] b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            if (a.Count() != b.Count())
            {
                return false;
            }

            return !a.Any(aa => !b.Any(bb => aa.Id == bb.Id));
        }

        /// <summary>
        /// Creates an array of strings based on the input value.
        /// </summary>
        /// <param name="value">The value can be any array or single value based on strings or integers.
        /// If the value is a string that contains ; it will be split based on the ; and each value will be converted to a string.</param>
        /// <param name="validate">Should the method raise errors if a string is missing.</param>
        /// <returns>An array of string, or null if no valid values exists.</returns>
        /// <exception cref="ArgumentException">If a value is invalid and no valid values exists.</exception>
        private LocaleString[] CreateArray(object value, bool validate)
        {
            if (value == null)
            {
                return null;
            }

            var ids = new List<object>();

            if (value is ILocaleString)
            {
                ids.Add(value);
            }
            else if (value is ILocaleString[])
            {
                ids.AddRange(value as ILocaleString[]);
            }
            else if (value is int)
            {
                ids.Add(value);
            }
            else if (value is int[])
            {
                foreach (var i in value as int[])
                {
                    ids.Add(i);
                }
            }
            else
            {
                string[] values = null;
                
                if (value is string[])
                {
                    values = value as string[];
                }
                else
                {
                    values = value.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }

                if (values != null && values.Length > 0)
                {
                    foreach (string v in values)
                    {
                        int i = 0;
                        if (int.TryParse(v, out i))
                        {
                            ids.Add(i);
                        }
                    }
                }
            }

            List<LocaleString> strings = new List<LocaleString>();
            foreach (var id in ids)
            {
                LocaleString o = this.Database.Categories.LookupString(id);
                if (o != null)
                {
                    strings.Add(o);
                }
                else if (validate)
                {
                    throw new ArgumentException("value must only contain existing strings.");
                }
            }

            if (strings.Count() <= 0)
            {
                return null;
            }

            return strings.ToArray();
        }

        /// <summary>
        /// Registers the Parent Attribute 
        /// </summary>
        /// <param name="strings">Strings array that needs to be registered.</param>
        private void RegisterParentAttribute(LocaleString[] strings)
        {
            if (strings != null)
            {
                foreach (LocaleString s in strings)
                {
                    s.RegisterParentAttribute(this);
                }
            }
        }

        /// <summary>
        /// Converts the source item to a new simple item.
        /// </summary>
        /// <returns>The converted item. </returns>
        internal override Core.Attribute ToSimple()
        {
            LocaleString[] strings = this._value as LocaleString[];

            Simple.LocaleString[] sss = null;
            if (strings != null)
            {
                sss = strings.Select(s => s.ToSimple() as Nordalix.Database.Administration.Simple.LocaleString).ToArray();
            }


            return new Simple.AttributeLocaleStringArray(
                this.Metadata,
                sss);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            LocaleString[] strings = this._value as LocaleString[];
            if (strings == null)
            {
                return this.Metadata.DefaultValueToString();
            }

            return string.Format(";{0};", string.Join(";", strings.Select(s => s.Id.ToString()).ToArray()));
        }

        /// <summary>
        /// Unregisters the Parent Attribute 
        /// </summary>
        /// <param name="strings">Strings array that needs to be unregistered.</param>
        private void UnregisterParentAttribute(LocaleString[] strings)
        {
            if (strings != null)
            {
                foreach (LocaleString s in strings)
                {
                    s.UnregisterParentAttribute(this);
                }
            }
        }
    }
}
