using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Simple;
using System.Linq;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Validation class for the <see cref="Group"/> type.
    /// </summary>
    public class GroupValidation : GroupValidationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupValidation"/> class.
        /// </summary>
        /// <param name="group">The group.</param>
        public GroupValidation(Group group)
        {
            if (group == null)
            {
                throw new ArgumentRequiredException("group");
            }

            this.Group = group;
            this.Groups = group.Groups.ToArray()
                .Where(g => g.Id != group.Id)
                .ToArray();
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        protected Group Group { get; set; }

        /// <summary>
        /// Validates the group.
        /// </summary>
        public void Validate()
        {
            base.Validate(this.Group);
        }
    }
}
