/*
 * Holds the settable fields of one principal: names, directory object id, claim encoding, group
 * and identity flags, role template, mail and on-premises directory info. Clone copies them into
 * an independent instance.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Timers;

using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Common;
using Ellavan.Utils;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
    public class PrincipalInfo : ICloneable
    {
		public string DisplayName { get; set; }
		public string LogonName { get; set; }
		public string AadObjectId { get; set; }
		public string ClaimEncodedName { get; set; }
		/// <summary>
		/// These bool? flags have three states, and null stays distinct from false through Clone.
		/// </summary>
		public bool? IsGroupClaim { get; set; }
		public GroupClaimType GroupClaimType { get; set; }
		public bool? IsSecurityGroupClaim { get; set; }
		public bool? IsExternalIdentity { get; set; } // Is user from external organization (outside domain)
		public bool? IsDynamicGroup { get; set; }
		public bool? IsOffice365Group { get; set; }
		public IdentityPrincipalType IdentityPrincipalType { get; set; }
		public string RoleTemplateId { get; set; }
		public string Mail { get; set; }
		public OnPremiseAdInfo OnPremiseInfo { get; set; }

		public object Clone()
		{
			// MemberwiseClone copies every property shallowly, which suits strings, enums and
			// nullable flags. OnPremiseInfo is a reference, though, so it is replaced with the
			// result of its own Clone. A null OnPremiseInfo is left null.
			var retVal = (PrincipalInfo)MemberwiseClone();
			if (OnPremiseInfo != null) retVal.OnPremiseInfo = (OnPremiseAdInfo)OnPremiseInfo.Clone();
			return retVal;
		}
	}
}
