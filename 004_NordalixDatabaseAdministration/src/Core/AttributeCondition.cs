/*
 * Holds one name/value pair that a table's attributes are tested against; the constructor rejects
 * a null, empty or whitespace name with ArgumentRequiredException but accepts any value, including
 * null.
 */
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
    [DataContract(IsReference = true)]
    public class AttributeCondition
    {
        public AttributeCondition(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentRequiredException("name");
            }

            this.Name = name;
            this.Value = value;
        }

        [DataMember]
        public string Name { get; internal set; }

        [DataMember]
        public string Value { get; internal set; }
    }
}
