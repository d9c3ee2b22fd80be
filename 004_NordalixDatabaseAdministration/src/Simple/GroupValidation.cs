/*
 * Validation wrapper that passes the given groups to the base class for its checks.
 */
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	public class GroupValidation : GroupValidationBase
	{
		public GroupValidation(IGroup[] groups)
		{
			Groups = groups;
		}
	}
}
