/*
 * Sorts principal types into the groups TrusteeTypeConverter tests. Four directory or cloud user
 * types count as global users, and four SharePoint or fake types count as SharePoint users.
 * Well-known principals count as security principles only when their WellKnownType is nonzero.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Expert
{
	internal class AicPrincipalExpert
	{
		public bool IsAicGlobalUser(PrincipalType type)
		{
			if (type == PrincipalType.ExtAadUser
			    || type == PrincipalType.AadPrincipal
			    || type == PrincipalType.AadUser
			    || type == PrincipalType.CloudUser)
			{
				return true;
			}
			return false;
		}
		
		public bool IsAicSharePointUser(PrincipalType type)
		{
			if (type == PrincipalType.FakeEmailPrincipal
			    || type == PrincipalType.FakeLongPrincipal
			    || type == PrincipalType.ExtSpUser
			    || type == PrincipalType.SpUser)
			{
				return true;
			}
			return false;
		}

		public bool IsAicSecurityPrinciple(Principal principal)
        {
			// A well-known principal whose WellKnownType is 0 is not treated as a security
			// principle.
			if (principal.Type == PrincipalType.WellKnownPrincipal && principal.WellKnownType != 0)
			{
				return true;
			}
			return false;
        }
	}
}
