/*
 * Container workflow for Group Policy event collection. For each scope it loads the event
 * collector settings. If they equal a default instance, it fills them from three registry values
 * and saves them when any value was applied. It then builds a component whose timeout is
 * CollectTimeout in seconds, and it logs neither stopping nor validation failures.
 */
using System;

using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore.Services.LogUtilities.InternalExceptionHandling;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Reporting.Impl;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpEventContainerWorkflow : AdContainerCommonWorkflow
    {
        private TimeSpan timeout;

        public GpEventContainerWorkflow(Guid containerId, string subsystemName,
            TimeSpan timeout)
            : base(
                containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid, subsystemName,
                RepositoryHelper.ConstructStatusDirectoryPath(containerId, GroupPolicySettings.GroupPolicyAuditedSystemGuid),
                timeout)
        {
            this.timeout = timeout;
        }

        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {

            // An empty machine name is passed to every registry read.
            string strScopeName = scopeItem.Name, strMachine = string.Empty;

            RegistryKeys registryKey;

            registryKey = RegistryKeys.GroupPolicyLogTimeSpan;
            string timeoutStr = RegistryMethods.GetRegistryKey(strScopeName, strMachine, registryKey.ToString());

            string currDomStr;
            registryKey = RegistryKeys.GroupPolicyLogCurrentDomain;
            currDomStr = RegistryMethods.GetRegistryKey(strScopeName, strMachine, registryKey.ToString());

            string rootDomStr;
            registryKey = RegistryKeys.GroupPolicyLogRootDomain;
            rootDomStr = RegistryMethods.GetRegistryKey(strScopeName, strMachine, registryKey.ToString());

            EventCollectorSettings settings = new EventCollectorSettingsManager(
                this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath,
                scopeItem.Name).GetSettings();

            // Registry values are used only when the stored settings equal defaults; otherwise the
            // registry is ignored. The flags must read exactly "true", since the comparison is
            // case-sensitive, so "True" gives false.
            if (settings.Equals(new EventCollectorSettings()))
            {
                if (!string.IsNullOrEmpty(currDomStr))
                    settings.CollectCurrentDomain = string.Compare(currDomStr, "true") == 0 ? true : false;
                if (!string.IsNullOrEmpty(rootDomStr))
                    settings.CollectRootDomain = string.Compare(rootDomStr, "true") == 0 ? true : false;

                if (!string.IsNullOrEmpty(timeoutStr))
                {
                    // Both timeouts get the same number. Example: "120" sets each to 120, and the
                    // component timeout becomes 120 seconds. Text that is not a number makes
                    // Convert.ToInt32 throw.
                    settings.CollectTimeout = Convert.ToInt32(timeoutStr);

                    settings.FastCollectTimeout = Convert.ToInt32(timeoutStr);
                }

                // Saves only if a registry value actually changed the defaults, so empty registry
                // values write nothing.
                if (!settings.Equals(new EventCollectorSettings()))
                    new EventCollectorSettingsManager(this.CommonContainerConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, scopeItem.Name).SaveEventCollectorSettings(scopeItem.Name, settings);
            }

            // The timeout comes from settings.CollectTimeout, not from the constructor's timeout
            // field.
            return GpWorkflowComponentsFactory.GetDefaultUpgradeValidationBasedComponent(
                scopeItem, this.CommonContainerConfiguration, TimeSpan.FromSeconds(settings.CollectTimeout), null);
        }

        protected override void LogStop()
        {
        }

        /// <summary>
        /// ValidationFailedException is skipped; all other exceptions go to the base logger.
        /// </summary>
        protected override void LogError(Exception e, string scopeName)
        {
            if (e is ValidationFailedException)
                return;

            base.LogError(e, scopeName);
        }
    }
}
