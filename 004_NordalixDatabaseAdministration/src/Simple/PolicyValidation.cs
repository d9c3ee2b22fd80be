/*
 * Stores the given policy array in the inherited Policies property, without checking it for null.
 */
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    public class PolicyValidation : PolicyValidationBase
    {
        public PolicyValidation(IPolicy[] policies)
        {
            this.Policies = policies;
        }
    }
}
