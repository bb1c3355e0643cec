/*
 * Container workflow for event collection. For each scope item it works out the event-collector
 * settings and then builds an upgrade-validation-based component whose timeout comes from those
 * settings. When the stored settings are still at their defaults, it fills them from the scope's
 * registry values and saves them back. Stop events and validation failures are not logged.
 */
using System;

using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Constants;
using RegistryKeys = Ellavan.ADA.Common.Registry.RegistryKeys;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
	public class EventContainerWorkflow : AdContainerCommonWorkflow
	{
		private TimeSpan operationTimeout;

		#region Public methods
		public EventContainerWorkflow(Guid containerId, string subsystemName, TimeSpan timeout)
			: base(
				containerId,
				new Guid(SubsystemIDs.AD_Collector_Id),
				subsystemName,
				RepositoryHelper
					.ConstructStatusDirectoryPath(
						containerId,
						new Guid(Ellavan.Auditing.Constants.SubsystemIDs.AD_Collector_Id)),
				timeout)
		{
			this.operationTimeout = timeout;
		}
		#endregion

		#region AdContainerCommonWorkflow members

		protected override WorkflowComponent CreateWorkflowComponent(Ellavan.AuditCoreHelpers.ConfigurationDataModel.ScopeCommonSettings scopeItem)
		{
			// Each key is read under the scope's name with an empty default, so a missing value
			// shows up as an empty string and is skipped below.
			string scopeCollectCurrDomain = RegistryMethods.GetRegistryKey(scopeItem.Name, string.Empty, RegistryKeys.CollectLogsCurrentDomain.ToString());
			string scopeCollectRootDomain = RegistryMethods.GetRegistryKey(scopeItem.Name, string.Empty, RegistryKeys.CollectLogsRootDomain.ToString());
			string scopeEventTimeout = RegistryMethods.GetRegistryKey(scopeItem.Name, string.Empty, RegistryKeys.CollectLogsTimeout.ToString());

			var settingsFromRegKeyManager = new EventCollectorSettingsManager(CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, scopeItem.Name);
			EventCollectorSettings eventCollectorSettings = settingsFromRegKeyManager.GetSettings();

			// Registry values are applied only while the stored settings still equal a freshly
			// constructed default, so values saved earlier are never overwritten from the
			// registry.
			if (eventCollectorSettings.Equals(new EventCollectorSettings()))// проверка, синхронизировались ли настройки из реестра
			{
				if (!string.IsNullOrEmpty(scopeCollectCurrDomain))
					eventCollectorSettings.CollectCurrentDomain = string.Compare(scopeCollectCurrDomain, Boolean.TrueString) == 0;

				if (!string.IsNullOrEmpty(scopeCollectRootDomain))
					eventCollectorSettings.CollectRootDomain = string.Compare(scopeCollectRootDomain, Boolean.TrueString) == 0;

				if (!string.IsNullOrEmpty(scopeEventTimeout))
				{
					// One registry value sets both timeouts. Text that is not a number makes
					// Convert.ToInt32 throw, and that aborts the component's creation.
					eventCollectorSettings.CollectTimeout = Convert.ToInt32(scopeEventTimeout);
					eventCollectorSettings.FastCollectTimeout = Convert.ToInt32(scopeEventTimeout);
				}

				// The settings are saved only if at least one registry value changed them. If
				// every key is empty, nothing is written, and the check above runs again next
				// time.
				if (!eventCollectorSettings.Equals(new EventCollectorSettings()))
				{
					settingsFromRegKeyManager.SaveEventCollectorSettings(scopeItem.Name, eventCollectorSettings);
				}
			}
			// CollectTimeout is taken as seconds. For example, a registry value "600" gives a
			// 10-minute component timeout, while the container's own timeout is used only by the
			// base.
			return
				WorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(
					scopeItem,
					CommonContainerConfiguration,
					TimeSpan.FromSeconds(eventCollectorSettings.CollectTimeout));
		}
		#endregion



		protected override void LogStop()
		{
			//  ignore
		}

		protected override void LogError(Exception e, string scopeName)
		{
			// Validation failures are dropped silently; every other exception goes to the base
			// logging.
			if (e is Common.Validation.ValidationFailedException) return;
			base.LogError(e, scopeName);
		}
	}
}
