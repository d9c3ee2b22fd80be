/*
 * Checks that a policy name is non-empty and not already used by any policy in Policies, which a
 * derived class fills in.
 */
using System.Linq;

namespace Nordalix.Database.Administration.Core
{
	public class PolicyValidationBase
		: ValidationBase
	{
		protected IPolicy[] Policies { get; set; }

		public void Validate(IPolicy policy)
		{
			this.ValidateName(policy);
		}

		public void ValidateName(IPolicy policy)
		{
			if (policy == null)
				throw new Core.ArgumentRequiredException("policy");

			IPolicy[] otherPolicies = null;

			// Policies sharing the checked policy's Id are left out, so a policy never clashes
			// with its own name; a null Policies list skips the uniqueness check.
			if (this.Policies != null)
				otherPolicies = (from p in this.Policies
										  where p.Id != policy.Id
										  select p).ToArray();

			this.ValidateName(otherPolicies, policy.Name);
		}

		public void ValidateName(string name)
		{
			this.ValidateName(this.Policies, name);
		}

		protected void ValidateName(IPolicy[] policies, string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new Core.SecurityObjectNameIsNullException("policy");

			if (policies != null)
			{
				if (base.AnyStringsEquals(
						(from p in policies
						 select p.Name).ToArray(), name))
				{
					throw new Core.SecurityObjectNameAlreadyExistsException("policy", name);
				}
			}
		}
	}
}
