/*
 * Reads the logon-events audit value from domain controller policy template files and rewrites it
 * so that successful logons are audited. Each read produces an AuditLogonEventsData that records
 * both the parsed value and the original value; the adjust method decides what to write from the
 * original, updates the current value and writes the file back. The list overloads apply the same
 * work to each entry and gather the results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditLogonEventsTuner
	{
		public List<AuditLogonEventsData> CheckAuditLogonEventsSettings(IEnumerable<PolicyDCTemplateFile> policyFiles)
		{
			List<AuditLogonEventsData> list = new List<AuditLogonEventsData>();
			if (policyFiles != null)
			{
				foreach (PolicyDCTemplateFile policyFile in policyFiles)
				{
					list.Add(CheckAuditLogonEventsSettings(policyFile));
				}
			}
			return list;
		}

		public AuditLogonEventsData CheckAuditLogonEventsSettings(PolicyDCTemplateFile policyFile)
		{
			AuditLogonEventsData auditLogonEventsData = new AuditLogonEventsData();
			auditLogonEventsData.DomainControllerName = policyFile.DC_Name;
			auditLogonEventsData.PolicyDataFile = policyFile;
			// Parsing happens only for a file that was read and is Unicode; every other case
			// copies the file's error text and sets FlagException, leaving the setting at its
			// default.
			if (auditLogonEventsData.PolicyDataFile.Read_Success)
			{
				if (auditLogonEventsData.PolicyDataFile.Is_Unicode)
				{
					try
					{
						auditLogonEventsData.AuditLogonEventsSetting = ParsePolicySettingValue(auditLogonEventsData.PolicyDataFile.GetValue(ResourceStrings.GetString(-1403049186), ResourceStrings.GetString(-1403044511), string.Empty));
						auditLogonEventsData.AuditLogonEventsSettingOriginalValue = auditLogonEventsData.AuditLogonEventsSetting;
					}
					catch (Exception ex)
					{
						string text = ResourceStrings.GetString(-1403006331) + ex.Message;
						Trace.TraceError(text);
						Trace.TraceError(ResourceStrings.GetString(-1403006293) + ex.StackTrace);
						Trace.TraceError(ex.GetType().ToString());
						auditLogonEventsData.Error = string.Format(ADCR_AuditResourcesUI.LogonAuditPolicyDetectingError, ex.Message);
						auditLogonEventsData.FlagException = true;
					}
					// Returns here even after a parse exception, so the caught error is not
					// overwritten by the file's error text below.
					return auditLogonEventsData;
				}
			}
			auditLogonEventsData.Error = auditLogonEventsData.PolicyDataFile.Error;
			auditLogonEventsData.FlagException = true;
			return auditLogonEventsData;
		}

		public bool AutoSetAuditLogonEventSettings(AuditLogonEventsData logonData, out ArrayList errors)
		{
			errors = new ArrayList();
			try
			{
				PolicySettingValues originalValue = logonData.AuditLogonEventsSettingOriginalValue;
				// Example: an original Failure writes the text that ParsePolicySettingValue maps
				// to SuccessFailure and sets SuccessFailure; NoAuditing or Success writes the
				// Success text. SuccessFailure and NotDefined change nothing, but the file is
				// still written and true is returned on a successful write.
				if (originalValue == PolicySettingValues.NoAuditing || originalValue == PolicySettingValues.Success)
				{
					logonData.PolicyDataFile.SetValue(ResourceStrings.GetString(-1403049186), ResourceStrings.GetString(-1403044511), ResourceStrings.GetString(-1403026748));
					logonData.AuditLogonEventsSetting = PolicySettingValues.Success;
				}
				else if (originalValue == PolicySettingValues.Failure)
				{
					logonData.PolicyDataFile.SetValue(ResourceStrings.GetString(-1403049186), ResourceStrings.GetString(-1403044511), ResourceStrings.GetString(-1403026789));
					logonData.AuditLogonEventsSetting = PolicySettingValues.SuccessFailure;
				}
				logonData.PolicyDataFile.WriteFile();
				if (logonData.PolicyDataFile.Write_Success)
				{
					return true;
				}
				logonData.Error = string.Format(ADCR_AuditResourcesUI.LogonAuditPolicyAdjustingError, logonData.PolicyDataFile.Error);
				errors.Add(logonData.Error);
			}
			catch (Exception ex)
			{
				// The list is replaced, so the caller receives only the exception message.
				errors = new ArrayList();
				Trace.TraceError(string.Format(ADCR_AuditResourcesUI.LogonAuditPolicyAdjustingError, ex.Message));
				Trace.TraceError(ResourceStrings.GetString(-1403044600), logonData.DomainControllerName);
				Trace.TraceError(ResourceStrings.GetString(-1403006293) + ex.StackTrace);
				logonData.FlagException = true;
				logonData.Error = string.Format(ADCR_AuditResourcesUI.LogonAuditPolicyAdjustingError, ex.Message);
				errors.Add(logonData.Error);
			}
			return false;
		}

		public bool AutoSetAuditLogonEventSettings(List<AuditLogonEventsData> logonData, out ArrayList errors)
		{
			errors = new ArrayList();
			bool allSet = true;
			if (logonData != null)
			{
				foreach (AuditLogonEventsData data in logonData)
				{
					ArrayList dataErrors = new ArrayList();
					// The non-short-circuit &= still adjusts every entry after a failure; for
					// three entries where the second fails, the result is false and errors holds
					// the second entry's messages. A null or empty list returns true.
					allSet &= AutoSetAuditLogonEventSettings(data, out dataErrors);
					errors.AddRange(dataErrors);
				}
			}
			return allSet;
		}

		private PolicySettingValues ParsePolicySettingValue(string value)
		{
			if (value == ResourceStrings.GetString(-1403012102))
			{
				return PolicySettingValues.NoAuditing;
			}
			if (value == ResourceStrings.GetString(-1403026748))
			{
				return PolicySettingValues.Success;
			}
			if (value == ResourceStrings.GetString(-1403026813))
			{
				return PolicySettingValues.Failure;
			}
			if (value == ResourceStrings.GetString(-1403026789))
			{
				return PolicySettingValues.SuccessFailure;
			}
			// Any value matching none of the four strings, including an empty one, gives
			// NotDefined.
			return PolicySettingValues.NotDefined;
		}
	}
}
