/*
 * Detects plans whose stored state-in-time sessions carry a managed object name that differs from
 * the container's current name, and renames those sessions. CheckAndUpdateAllContainers walks
 * every scoped plan and managed-object pair, skips pairs whose reporting, state-in-time or audit
 * settings are disabled, and calls CheckAndUpdate. CheckAndUpdate collects the plan's sessions for
 * each product code through a manager built from the plan's reporting settings and compares their
 * names with the name from the config server. Only on a mismatch does it run the rename through
 * SynchronizationHelper.SynchronousRun, under a global wait handle name derived from the plan ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.ADA.Common.DBReporting
{
	using ReportingSettings = Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings;

	public class RenameStateInTimeManager

	{
		/// <summary>
		/// Used for container name lookups; CreateStateInTimeManager fetches its own instance.
		/// </summary>
		private readonly IConfigServer _configServer = ConfigServerFactory.GetInstance();

		public RenameStateInTimeManager()
			: base()
		{
			return;
		}


		public void CheckAndUpdateAllContainers()
		{
			System.Diagnostics.Trace.TraceInformation("Session Rename Service started");

			Dictionary<
				KeyValuePair<Guid, Guid>, IEnumerable<Guid>> containersWithItems =
					CommonContainerConfigurationHelper.GetScopedItems(null, null, null);

			var processed = new HashSet<Guid>();
			foreach (KeyValuePair<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> kvp in containersWithItems)
			{
				// A plan ID is recorded only after success, so a plan that failed or was disabled
				// for one managed object is tried again for its next entry.
				if (processed.Contains(kvp.Key.Key))
				{
					continue;
				}

				// Settings are read per plan and managed-object pair, so enablement is checked per
				// pair.
				var containerConfiguration = new CommonContainerConfigurationProvider(kvp.Key.Key, kvp.Key.Value).GetConfiguration();
				if (containerConfiguration.ReportingSettings.Enabled == false 
					|| containerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled == false
					|| containerConfiguration.AuditSystemSettings.Enabled == false)
				{
					System.Diagnostics.Trace.TraceInformation("Skip Auditing Plan with plan ID {0} and Managed Object ID {1} because it is disabled", kvp.Key.Key, kvp.Key.Value);
					continue;
				}

				try
				{
					CheckAndUpdate(kvp.Key.Key.ToString());
					processed.Add(kvp.Key.Key);
				}
				catch (Exception e)
				{
					// Errors are traced and the loop goes on with the next entry.
					System.Diagnostics.Trace.TraceError("Container rename operation failed ID: {0}, Message: {1}", kvp.Key.Key, e);
				}
			}
        }

		public void CheckAndUpdate(string managedPlanId)
		{
			System.Diagnostics.Trace.TraceInformation("Container with ID {0} check for renaming started" , managedPlanId);

			var sessions = new List<IManagedObjectConfSession>();
			// This manager is disposed before any rename, which creates its own manager.
			using (var stm = CreateStateInTimeManager(managedPlanId))
			{
				foreach (var productCode in ContainerRenameStateInTimeManager.ProductCodes)
				{
					foreach (var session in stm.GetSessions(productCode))
					{
						// Keeps only sessions of this plan, with IDs compared as strings ignoring
						// case.
						if (managedPlanId.Equals(session.ManagedObjectId, StringComparison.OrdinalIgnoreCase))
						{
							sessions.Add(session);
						}
					}
				}
			}

			var containerName = this.GetContainerName(managedPlanId);
			// Renames only if some session's object name differs ignoring case; with no sessions
			// nothing happens.
			if (sessions.Any(a => !a.ManagedObject.Equals(containerName, StringComparison.OrdinalIgnoreCase)))
			{
				System.Diagnostics.Trace.TraceInformation("Container with ID {0} check for renaming has existing sessions with different name. Rename SessinoInTime started." , managedPlanId);
				UpdateStateInTimeSynchronous(managedPlanId);
			}
            else
			{
				System.Diagnostics.Trace.TraceInformation("Container with ID {0} does not have sessions with different name. Skip renaming", managedPlanId);
			}
		}

		private string GetContainerName(string plan)
		{
			// The plan string must parse as a GUID, or the Guid constructor throws.
			return new ContainerConfigurationLoader(this._configServer, new Guid(plan)).ContainerName;
		}

		private ContainerRenameStateInTimeManager CreateStateInTimeManager(string plan)
		{
			// Starts from default settings and overlays the plan's stored reporting settings.
			ReportingSettings reportingSettings = new ReportingSettings();
			var updater = new ReportingSettingsUpdater(ConfigServerFactory.GetInstance(), new Guid(plan));
			updater.UpdateSettings(reportingSettings);
			return new ContainerRenameStateInTimeManager(reportingSettings);
		}

		public void UpdateStateInTimeSynchronous(string managedPlanId)
		{
			Ellavan.Common.Services.Threading.SynchronizationHelper.SynchronousRun(() =>
			{
                UpdateStateInTime(managedPlanId);
            }, GetGreatWaitHandleName(managedPlanId), false);
		}

		private void UpdateStateInTime(string managedPlanId)
		{
			System.Diagnostics.Trace.TraceInformation("Container Rename operation started for container with ID {0}", managedPlanId);

			using (ContainerRenameStateInTimeManager stm = CreateStateInTimeManager(managedPlanId))
			{
				// The name is read again here rather than taken from CheckAndUpdate, so the name
				// used is the one current when the rename runs.
				string containerName = GetContainerName(managedPlanId);
				System.Diagnostics.Trace.TraceInformation("Container with {0} and new name '{1}' started rename sessions", managedPlanId, containerName);
				stm.UpdateSessionsNames(containerName, managedPlanId);
			}
		}

		private static string GetGreatWaitHandleName(string containerGuid)
		{
			// The handle name is a fixed prefix followed by the plan ID, so each plan gets its own
			// name.
			return Ellavan.Common.Services.Threading.SynchronizationHelper.CreateGlobalWaitHandleName(String.Format("{0}{1}", @"ADAAdapter-{5AAAD1BE-4BA6-425E-A0CE-2624C540F69B}", containerGuid));
		}
	}
}
