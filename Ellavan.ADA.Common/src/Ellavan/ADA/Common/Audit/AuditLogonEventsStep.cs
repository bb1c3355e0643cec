/*
 * Checks, and if asked repairs, logon-event auditing on one domain controller as a threaded step.
 * PerformAction takes a named single-instance guard, runs DetectAuditSettings, and calls
 * AdjustAuditSettings only when detection fails and the settings require adjustment. Detection
 * stores the data object that adjustment then edits, so the two must run in that order. Problems
 * are reported through the optional error handler and by clearing Configured on the one step
 * result returned.
 */
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditLogonEventsStep : IThreadRunable<AuditStepResults>
	{
		private readonly string singleInstanceName = ResourceStrings.GetString(-1403044652);

		private IErrorHandler<ServiceRecord> errorHandler;

		private AutoAuditSettings settings;

		private AuditLogonEventsTuner tuner = new AuditLogonEventsTuner();

		private PolicyDCTemplateFile policyFile;

		private AuditLogonEventsData logonEventsData;

		private SingleAuditStepResult stepResult;

		public AuditLogonEventsStep(AutoAuditSettings settings, PolicyDCTemplateFile policyFile)
		{
			this.settings = settings;
			this.policyFile = policyFile;
			// Keyed by the policy file's DC name; this is the single entry PerformAction returns.
			stepResult = new SingleAuditStepResult
			{
				ServerOrDomainName = policyFile.DC_Name
			};
		}

		/// <summary>
		/// A null handler is ignored, which leaves errorHandler null; errors are then not logged.
		/// </summary>
		public AuditLogonEventsStep(AutoAuditSettings settings, PolicyDCTemplateFile policyFile, IErrorHandler<ServiceRecord> errorHandler)
			: this(settings, policyFile)
		{
			if (errorHandler != null)
			{
				this.errorHandler = errorHandler;
			}
		}

		public bool DetectAuditSettings()
		{
			Trace.TraceInformation(ResourceStrings.GetString(-1403044725), policyFile.DC_Name);
			logonEventsData = tuner.CheckAuditLogonEventsSettings(policyFile);
			bool result = CheckDetectedSettings();
			Trace.TraceInformation(ResourceStrings.GetString(-1403044679), policyFile.DC_Name, result.ToString());
			return result;
		}

		private bool CheckDetectedSettings()
		{
			// A failed file read is checked first; the tuner also copies that text into the data's
			// Error, and returning here keeps it from being reported twice.
			if (!string.IsNullOrEmpty(logonEventsData.PolicyDataFile.Error))
			{
				string message = string.Format(EllavanLoggingRecords.ErrorDetectingAuditLogonEventsSettings, logonEventsData.DomainControllerName, logonEventsData.PolicyDataFile.Error);
				errorHandler?.LogError(new ServiceRecord(message, settings.DomainName, Status.Error, ChangeProviderType.Full.ToString()));
				stepResult.Configured = false;
				return false;
			}
			if (!string.IsNullOrEmpty(logonEventsData.Error))
			{
				string message = string.Format(EllavanLoggingRecords.ErrorDetectingAuditLogonEventsSettings, logonEventsData.DomainControllerName, logonEventsData.Error);
				errorHandler?.LogError(new ServiceRecord(message, settings.DomainName, Status.Error, ChangeProviderType.Full.ToString()));
				stepResult.Configured = false;
				return false;
			}
			// Only Success and SuccessFailure count as correctly set; NoAuditing, Failure and
			// NotDefined trace a warning and return false without clearing Configured, which
			// leaves the outcome to AdjustAuditSettings.
			if (logonEventsData.AuditLogonEventsSetting != PolicySettingValues.Success && logonEventsData.AuditLogonEventsSetting != PolicySettingValues.SuccessFailure)
			{
				Trace.TraceWarning(ResourceStrings.GetString(-1403044768), logonEventsData.DomainControllerName);
			}
			else
			{
				return true;
			}
			return false;
		}

		public bool AdjustAuditSettings()
		{
			Trace.TraceInformation(ResourceStrings.GetString(-1403044848), policyFile.DC_Name);
			bool adjusted = false;
			ArrayList errors = new ArrayList();
			// The tuner replaces the empty list through the out parameter, so errors holds only
			// the tuner's messages at this point.
			adjusted = tuner.AutoSetAuditLogonEventSettings(logonEventsData, out errors);
			string domainControllerName = logonEventsData.DomainControllerName;
			bool updated = true;
			string updateError = string.Empty;
			// The policy version bump and refresh run only when the tuner actually wrote a change
			// and the DC name is known; otherwise updated stays true and no refresh error is
			// added.
			if (!string.IsNullOrEmpty(domainControllerName))
			{
				if (adjusted)
				{
					string logonReason = ResourceStrings.GetString(-1403044386);
					GPOClass.IncrementGPVer(settings.DomainName, domainControllerName, ADCR_AuditResources.DefaultPolicyGuid, Configuration.Computer, logonReason);
					string dcOSVersion = OSVersionHelper.GetDCOSVersion(domainControllerName);
					bool osVersionUnknown = string.IsNullOrEmpty(dcOSVersion);
					// An unknown OS version falls back to GP_Update; GP2000_Update is chosen only
					// when the version string contains the resource text loaded just above.
					if (osVersionUnknown)
					{
						updated = GPOClass.GP_Update(domainControllerName, ref updateError, null);
					}
					else
					{
						string windows2000Version = ResourceStrings.GetString(-1403044437);
						if (dcOSVersion.Contains(windows2000Version))
						{
							updated = GPOClass.GP2000_Update(domainControllerName, ref updateError, null);
						}
						else
						{
							updated = GPOClass.GP_Update(domainControllerName, ref updateError, null);
						}
					}
				}
			}
			if (!updated)
			{
				errors.Add(updateError);
			}
			if (!settings.SupressAdjustmentWarnings)
			{
				LogAdjustmentWarnings(errors);
			}
			Trace.TraceInformation(ResourceStrings.GetString(-1403044418), policyFile.DC_Name, adjusted.ToString());
			// Any tuner or refresh error clears Configured, yet the return value reports only
			// whether the tuner wrote the file, so a written change whose refresh failed still
			// returns true.
			if (errors != null && errors.Count > 0)
			{
				stepResult.Configured = false;
			}
			return adjusted;
		}

		private void LogAdjustmentWarnings(ArrayList errors)
		{
			foreach (string error in errors)
			{
				errorHandler?.LogError(new ServiceRecord(error.ToString(), settings.DomainName, Status.Warning, ChangeProviderType.Full.ToString()));
			}
		}

		AuditStepResults IThreadRunable<AuditStepResults>.PerformAction()
		{
			using (SingleInstance singleInstance = new SingleInstance(singleInstanceName))
			{
				singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
				// Adjustment runs only when detection returned false and the settings demand it,
				// and it depends on the data that detection just stored.
				if (!DetectAuditSettings() && settings.AdjustRequired)
				{
					AdjustAuditSettings();
				}
				return new AuditStepResults
				{
					Results = new List<SingleAuditStepResult>(1) { stepResult }
				};
			}
		}
	}
}
