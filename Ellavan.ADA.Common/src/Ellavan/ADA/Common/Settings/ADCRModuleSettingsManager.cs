/*
 * Loads per-scope module settings from the audit archive and applies them to the current process.
 * The settings path is the archive path read from the container configuration, plus a subfolder
 * chosen from the scope GUID. A default settings file is created when none exists, and then the
 * typed settings are read. The threading method uses these settings to set the scope timeout and
 * the process-wide thread pool limits.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.Configuration.ModuleSettings;

namespace Ellavan.ADA.Common.Settings {
	public class ADCRModuleSettingsManager {
		/// <summary>
		/// serverId and scopeId select the container configuration whose audit archive gives the
		/// base path, and repPath names the subfolder under it.
		/// </summary>
		private static T GetIndividualADCRModuleSettings<T>(Guid serverId, Guid scopeId, string repPath, string messageBoxCaption) 
            where T : new()
		{
			string directoryPath = Path.Combine(RepositoryHelper.ConstructStaPath(new Ellavan.AuditCoreHelpers.ConfigServerHelpers.CommonContainerConfigurationProvider(serverId, scopeId).GetConfiguration().CommonSettings.AuditArchive), repPath);
			// Creating the default first lets the following read find a file even on first use.
			ModuleSettingsReader.CreateIfNotExists(directoryPath, UntranslatableRes.ADCRModuleSettings);
			var result = ModuleSettingsReader.ReadModuleConfig<T>(directoryPath, messageBoxCaption);
			Trace.TraceInformation("Individual module settings for {0} created: " + (result == null ? null : result.ToString()));		
			return result;
		}

		/// <summary>
		/// Added (callers 003, 013, 018, 021): the container's thread pool limits and scope timeout
		/// from the audited system's module settings, as 111's and 102's module settings managers
		/// apply theirs. Failures are only traced; the timeout then stays infinite and the thread
		/// pool as it was.
		/// </summary>
		public static void ApplyContainerThreadingSettings(Guid containerId, Guid auditSystemId, out TimeSpan timeout) {
			timeout = Ellavan.Common.Services.Threading.TimeSpanTimeout.InfiniteTimeSpan;
			try {
				// The audit system GUID serves as both the configuration scope and the key that
				// picks the subfolder.
				var settings = GetIndividualADCRModuleSettings<CommonModuleSettings>(containerId, auditSystemId, SpecifyRepPath(auditSystemId), "ADCR");
				// Zero or negative values keep the infinite timeout and are only traced.
				if (settings.ScopeRunningTimeout > 0)
					timeout = TimeSpan.FromSeconds(settings.ScopeRunningTimeout);
				else
					Trace.TraceInformation("ScopeRunningTimeout: " + settings.ScopeRunningTimeout);
				// The same value is used for worker and I/O completion threads, in both the
				// minimum and the maximum call. Both calls report invalid values by returning
				// false, not by throwing, so such values never reach the catch.
				System.Threading.ThreadPool.SetMinThreads(settings.ContainerThreadPoolMinThreads, settings.ContainerThreadPoolMinThreads);
				System.Threading.ThreadPool.SetMaxThreads(settings.ContainerThreadPoolMaxThreads, settings.ContainerThreadPoolMaxThreads);
			} catch (Exception ex) {
				Trace.TraceInformation("ApplyContainerThreadingSettings - error\r\n" + ex);
			}
		}

		/// <summary>
		/// Only the three known scope GUIDs map to a folder. Any other GUID throws, which the
		/// threading method catches and traces.
		/// </summary>
		private static string SpecifyRepPath(Guid scopeId) {
			if (scopeId == new Guid(Constants.ModuleSettingsGuids.AdScopeId)) {
				return "Active Directory";
			} else if (scopeId == new Guid(Constants.ModuleSettingsGuids.ExchangeScopeId)) {
				return "Exchange";
			} else if (scopeId == new Guid(Constants.ModuleSettingsGuids.GroupPolicyChangesScopeId)) {
				return "Group Policy";
			} else {
				throw new ArgumentException("Incorrect scope GUID was specified");
			}
		} 
	}
}
