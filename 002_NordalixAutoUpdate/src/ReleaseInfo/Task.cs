/*
 * Data contract for a task entry, holding a type string, title, category and description.
 */
namespace Nordalix.AutoUpdate.ReleaseInfo
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class Task
    {
        public enum TaskType
        {
            Feature,
            Bug
        }

        [DataMember(Name = "type")]
        public string TypeAsString { get; set; }

        /// <summary>
        /// Uppercases only the first letter before a case-sensitive Enum.Parse: "feature" becomes
        /// Feature and "bug" becomes Bug, but "BUG" stays "BUG" and throws. Any other value, an
        /// empty string or null also throws.
        /// </summary>
        public TaskType Type => (TaskType)Enum.Parse(typeof(TaskType), this.TypeAsString.Substring(0, 1).ToUpper() + this.TypeAsString.Substring(1));

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "category")]
        public string Category { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
