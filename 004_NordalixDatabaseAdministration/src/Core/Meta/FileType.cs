/*
 * A serializable file-type metadata record whose Equals accepts several kinds of key, so one
 * instance can match another FileType, an int id, numeric text or a name. Setters are internal, so
 * only this assembly fills the values.
 */
namespace Nordalix.Database.Administration.Core.Meta
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true)]
    public class FileType
    {
        internal FileType() { }

        [DataMember]
        public SystemLocaleString DisplayName { get; internal set; }

        [DataMember]
        public int Id { get; internal set; }

        [DataMember]
        public bool IsCached { get; internal set; }

        [DataMember]
        public bool IsInStructure { get; internal set; }

        [DataMember]
        public string Name { get; internal set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (obj is FileType)
            {
                // Another FileType matches only when it is the same instance, because
                // object.Equals compares references.
                return base.Equals(obj);
            }
            else if (obj.GetType() == typeof(int))
            {
                return this.Id == (int)obj;
            }
            else
            {
                int i;
                // Any other object is compared by its ToString text: "42" matches Id 42, and
                // non-numeric text matches Name ignoring case.
                if (Int32.TryParse(obj.ToString(), out i))
                {
                    return i == this.Id;
                }
                else
                {
                    return String.Compare(obj.ToString(), this.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }
        }

        /// <summary>
        /// The hash uses only Id.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
