/*
 * Validates a Full.Policy against the other policies in its Policies collection, leaving out any
 * with the same Id, so Validate runs only the name checks.
 */
using System.Linq;

namespace Nordalix.Database.Administration.Full
{
	public class PolicyValidation
		: Core.PolicyValidationBase
	{
		public PolicyValidation(Policy policy)
		{
			#region Preconditions

			if (policy == null)
				throw new Core.ArgumentRequiredException("policy");

			#endregion

			this.Policy = policy;
			this.Policies = policy.Policies.ToArray().Where((p) => p.Id != policy.Id).ToArray();
		}

		protected Policy Policy { get; set; }

		public void Validate()
		{
			this.Validate(this.Policy);
		}

	}
}
