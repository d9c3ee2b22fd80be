using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Full.Meta;
using Nordalix.Database.Administration.Simple;
using System.Linq;
using System.Text;

namespace Nordalix.Database.Administration.Full.Extensions
{
    /// <summary>
    /// Extensions for the <see cref="Nordalix.Database.Administration.Simple.SynchronizationParentField"/> class.
    /// </summary>
    public static class SynchronizationParentFieldExtensions
    {
        /// <summary>
        /// Initializes the parent field with the properties from the related field.
        /// </summary>
        /// <param name="field">The parent field.</param>
        /// <param name="sourceField">The related field.</param>
        public static void Load(this SynchronizationParentField field, RelationField sourceField)
        {
            field.Id = sourceField.Id;
            field.Name = sourceField.Name;
            field.DisplayName = sourceField.DisplayName.GetString();

            if (string.IsNullOrWhiteSpace(field.DisplayName))
            {
                field.DisplayName = field.Name;
            }
        }
    }
}
