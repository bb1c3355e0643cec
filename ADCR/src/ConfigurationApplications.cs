// Written from its caller (Program.OpenMainForm): the audited system whose licence the audit wizard
// checks (LicenseVerifier.CheckLicense takes an audited-system id). The value is not in the tree: it
// names 006's Active Directory audited system (inferred); no licence is made or bypassed.
using Ellavan.ADA.ActiveDirectory;

internal static class ConfigurationApplications
{
	internal static readonly string CValidGuids = ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid.ToString();
}
