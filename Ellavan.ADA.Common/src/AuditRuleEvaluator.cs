using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.Common.Audit;

/// <summary>
/// Checks (CheckAuditSettings) and sets (SetAuditSettings) the object-level audit of the domain, configuration and schema naming contexts
/// for AuditStepRunner. A container is right when AD_Audit_Functions.IsAuditEnabled accepts its SACL: success
/// audit for Everyone, container-inherited, covering the 852067 mask.
/// </summary>
internal sealed class AuditRuleEvaluator
{
	private const int RequiredAuditMask = 852067;

	/// <summary>
	/// Reads the SACLs into <paramref name="levelSettings"/>. Configuration and schema belong to the forest root
	/// and are checked only with the domain level (or the root domain asked for); schema only when collected.
	/// Returns true when every checked container is right; read failures go to <paramref name="errors"/>.
	/// </summary>
	public bool CheckAuditSettings(bool processRootDomain, bool processDomainLevel, bool collectSchema, string rootDomainName, string domainName, ref AuditOblectLevelSettings levelSettings, ArrayList errors)
	{
		if (levelSettings == null)
		{
			levelSettings = new AuditOblectLevelSettings();
		}
		bool forestLevel = processDomainLevel || processRootDomain;
		levelSettings.IsShowSchemaInfo = collectSchema;
		levelSettings.IsRightDomainSettings = true;
		levelSettings.IsRightConfigurationSettings = true;
		levelSettings.IsRightSchemaSettings = true;
		try
		{
			string errorText = string.Empty;
			levelSettings.IsRightDomainSettings = IsRight(domainName, "defaultNamingContext", ref errorText);
			if (forestLevel)
			{
				levelSettings.IsRightConfigurationSettings = IsRight(rootDomainName, "configurationNamingContext", ref errorText);
				if (collectSchema)
				{
					levelSettings.IsRightSchemaSettings = IsRight(rootDomainName, "schemaNamingContext", ref errorText);
				}
			}
			if (!string.IsNullOrEmpty(errorText))
			{
				levelSettings.Error = errorText;
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError("AuditRuleEvaluator: audit settings of {0} could not be read. {1}", domainName, ex);
			levelSettings.Error = AD_Audit_Functions.GetFormatedAuditingErrorTextFromResources(domainName, ex.Message);
			errors.Add(levelSettings.Error);
			return false;
		}
		return levelSettings.IsRightDomainSettings && levelSettings.IsRightConfigurationSettings && levelSettings.IsRightSchemaSettings;
	}

	/// <summary>
	/// Adds the missing audit rule to each container CheckAuditSettings found wrong. Returns false when any could not be set;
	/// the reasons go to <paramref name="errors"/>.
	/// </summary>
	public bool SetAuditSettings(bool processDomainLevel, bool collectSchema, string rootDomainName, string domainName, AuditOblectLevelSettings levelSettings, ArrayList errors)
	{
		bool result = true;
		if (!levelSettings.IsRightDomainSettings)
		{
			levelSettings.IsSetRightDomainSettings = SetRule(domainName, "defaultNamingContext", errors);
			result &= levelSettings.IsSetRightDomainSettings;
		}
		if (processDomainLevel && !levelSettings.IsRightConfigurationSettings)
		{
			levelSettings.IsSetRightConfigurationSettings = SetRule(rootDomainName, "configurationNamingContext", errors);
			result &= levelSettings.IsSetRightConfigurationSettings;
		}
		if (processDomainLevel && collectSchema && !levelSettings.IsRightSchemaSettings)
		{
			levelSettings.IsSetRightSchemaSettings = SetRule(rootDomainName, "schemaNamingContext", errors);
			result &= levelSettings.IsSetRightSchemaSettings;
		}
		return result;
	}

	private static bool IsRight(string server, string namingContext, ref string errorText)
	{
		using (DirectoryEntry entry = OpenNamingContext(server, namingContext))
		{
			string sddl = entry.ObjectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Audit);
			string text = string.Empty;
			bool right = AD_Audit_Functions.IsAuditEnabled(sddl, entry.Path, ref text, true);
			if (!string.IsNullOrEmpty(text))
			{
				errorText = text;
			}
			return right;
		}
	}

	private static bool SetRule(string server, string namingContext, ArrayList errors)
	{
		try
		{
			using (DirectoryEntry entry = OpenNamingContext(server, namingContext))
			{
				entry.ObjectSecurity.AddAuditRule(new ActiveDirectoryAuditRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
					(ActiveDirectoryRights)RequiredAuditMask, System.Security.AccessControl.AuditFlags.Success, ActiveDirectorySecurityInheritance.All));
				entry.CommitChanges();
			}
			return true;
		}
		catch (Exception ex)
		{
			Trace.TraceError("AuditRuleEvaluator: audit settings of {0} ({1}) could not be set. {2}", server, namingContext, ex);
			errors.Add(AD_Audit_Functions.GetFormatedAuditingErrorTextFromResources(server, ex.Message));
			return false;
		}
	}

	private static DirectoryEntry OpenNamingContext(string server, string namingContext)
	{
		string dn;
		using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + server + "/RootDSE"))
		{
			dn = (string)rootDse.Properties[namingContext].Value;
		}
		DirectoryEntry entry = new DirectoryEntry("LDAP://" + server + "/" + dn);
		entry.Options.SecurityMasks = SecurityMasks.Sacl;
		return entry;
	}
}
