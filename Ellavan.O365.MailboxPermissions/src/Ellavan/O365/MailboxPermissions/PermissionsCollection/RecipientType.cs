using Ellavan.ADA.ExchangeServer;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.MailboxPermissions.PermissionsCollection
{
	/// <summary>
	/// This static class is used for check is some principal should be collected
	/// </summary>
	public static class RecipientType
	{
		/// <summary>
		/// Principals from this list should be collected
		/// </summary>
		static readonly HashSet<string> AllowedSecurityPrincipals;

		/// <summary>
		/// Principals from this list should be collected with including manager
		/// </summary>
		static readonly HashSet<string> SecurityGroup;

		/// <summary>
		/// File the lists
		/// </summary>
		static RecipientType()
		{
			// Comparison ignores case, so type names from PowerShell output match regardless of
			// casing.
			AllowedSecurityPrincipals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				RecipientTypeDetails.RoleGroup.ToString(),
				RecipientTypeDetails.MailUniversalSecurityGroup.ToString(),
				RecipientTypeDetails.MailUser.ToString(),
				RecipientTypeDetails.GuestMailUser.ToString(),
			};

			// from ADA
			SecurityGroup = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				RecipientTypeDetails.RoleGroup.ToString(),
				RecipientTypeDetails.MailUniversalSecurityGroup.ToString(),
			};
		}

		public static bool IsAllowedSecurityPrincipal(RecipientTypeDetails type)
		{
			// Matches on the enum name, so a renamed enum member silently stops matching.
			return AllowedSecurityPrincipals.Contains(type.ToString());
		}

		public static bool IsAllowedSecurityPrincipal(string recipientTypeDetails)
		{
			return AllowedSecurityPrincipals.Contains(recipientTypeDetails);
		}

		public static bool IsSecurityGroup(string recipientTypeDetails)
		{
			return SecurityGroup.Contains(recipientTypeDetails);
		}
	}
}
