/*
 * Reads a group policy's version number once, during construction, from the GPT.INI file in the
 * domain controller's SYSVOL share. The number is split into computer and user revisions by
 * GroupPolicyVersion.Parse.
 */
using Ellavan.ADA.Common.Audit;
using System;


namespace Ellavan.ADA.GroupPolicy
{
	internal class GroupPolicyTemplate
	{
		private GroupPolicyVersion versionNumber;

		private Guid policyId;


		public GroupPolicyTemplate(string domainController, string domainName, Guid policyId)
		{
			SetPolicyId(policyId);
			LoadVersion(domainName, domainController, policyId);
		}

		private void LoadVersion(string domainName, string domainController, Guid policyGuid)
		{
			// The "b" format wraps the GUID in braces, giving a path of the form
			// \\dc\SYSVOL\domain\Policies\{guid}\GPT.INI.
			string policyPath = string.Format(@"\\{0}\SYSVOL\{1}\Policies\{2}\GPT.INI", domainController, domainName, policyGuid.ToString("b"));
			int version = 0;
			// When the value is missing or is not an integer, TryParse leaves version at 0, so
			// both revisions read as zero.
			int.TryParse(IniFileWriter.ReadValue(policyPath, "General", "Version", string.Empty), out version);
			SetVersionNumber(GroupPolicyVersion.Parse(version));
		}

		public GroupPolicyVersion VersionNumber
		{
			get
			{
				return versionNumber;
			}
		}

		private void SetVersionNumber(GroupPolicyVersion value)
		{
			versionNumber = value;
		}

		public Guid PolicyId
		{
			get
			{
				return policyId;
			}
		}
		
		private void SetPolicyId(Guid value)
		{
			policyId = value;
		}
	}
}
