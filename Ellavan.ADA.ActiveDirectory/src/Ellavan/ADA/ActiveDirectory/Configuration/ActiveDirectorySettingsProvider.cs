/*
 * Builds an ActiveDirectorySettings object by reading from the config server instance returned by
 * ConfigServerFactory. Each helper updater fills one section of the new object in place: common
 * settings, audit system settings, scope settings, reporting settings and state-in-time settings.
 * The two collection flags are read after that directly from the audited system node. Task info is
 * handled last, gets the whole object, and is written to the trace. The container GUID and the
 * scope items GUID given to the constructor choose which nodes are read.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using ConfigServerHelpers = Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using System;
using System.Diagnostics;

namespace Ellavan.ADA.ActiveDirectory.Configuration
{
    public class ActiveDirectorySettingsProvider
    {
        /// <summary>
        /// containerGuid is used by almost every reader, while scopeItemsGuid is used only for the
        /// scope settings.
        /// </summary>
        private readonly Guid containerGuid;
        private readonly Guid scopeItemsGuid;

        /// <summary>
        /// The audited system GUID is exposed again here so that callers and the readers below use
        /// one value.
        /// </summary>
        public static readonly Guid ActiveDirectoryAuditedSystemGuid = ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid;

        public ActiveDirectorySettingsProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            this.containerGuid = containerGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        public ActiveDirectorySettings GetConfiguration()
        {
            IConfigServer instance = ConfigServerFactory.GetInstance();
            ActiveDirectorySettings settings = new ActiveDirectorySettings();
            ConfigServerHelpers.CommonSettingsUpdater commonSettingsUpdater = new ConfigServerHelpers.CommonSettingsUpdater(instance, ActiveDirectoryAuditedSystemGuid);
            // Common settings are read through the accumulated wrapper around the plain updater,
            // not through the plain updater directly.
            new ConfigServerHelpers.CommonSettingsUpdaterAccumulated(ActiveDirectoryAuditedSystemGuid, commonSettingsUpdater).UpdateCommonSettings(settings.CommonSettings);
            ConfigServerHelpers.AuditSystemCommonSettingsUpdater auditSystemCommonSettingsUpdater = new ConfigServerHelpers.AuditSystemCommonSettingsUpdater(instance, ActiveDirectoryAuditedSystemGuid, containerGuid);
            auditSystemCommonSettingsUpdater.UpdateAuditSystemCommonSettings(settings.AuditSystemSettings);
            ConfigServerHelpers.ScopeCommonSettingsUpdater scopeCommonSettingsUpdater = new ConfigServerHelpers.ScopeCommonSettingsUpdater(instance, containerGuid, scopeItemsGuid);
            scopeCommonSettingsUpdater.UpdateSettings(settings.ScopeSettings);
            ConfigServerHelpers.ReportingSettingsUpdater reportingSettingsUpdater = new ConfigServerHelpers.ReportingSettingsUpdater(instance, containerGuid);
            reportingSettingsUpdater.UpdateSettings(settings.ReportingSettings);
            ConfigServerHelpers.StateInTimeSettingsUpdater stateInTimeSettingsUpdater = new ConfigServerHelpers.StateInTimeSettingsUpdater(instance, containerGuid, ActiveDirectoryAuditedSystemGuid);
            stateInTimeSettingsUpdater.UpdateSettings(settings.StateInTimeSettings);
            // These two properties are set after the audit system updater has filled the same
            // object, so the values read here are the ones the returned settings keep.
            ReadCollectionSettings(instance, settings.AuditSystemSettings);
            ProcessTaskInfo(settings);
            return settings;
        }

        private void ReadCollectionSettings(IConfigServer configServer, ActiveDirectoryAuditSystemSettings auditSystemSettings)
        {
            IACNode auditedSystemNode = ConfigServerHelpers.EllavanAuditorNodesProvider.GetAuditedSystemNode(configServer, containerGuid, ActiveDirectorySettingsProvider.ActiveDirectoryAuditedSystemGuid);
            // true and false are passed as the default values, so when the node holds no such
            // attribute, configuration is collected and schema is not.
            auditSystemSettings.CollectConfiguration = auditedSystemNode.GetAttributeBool("CollectConfiguration", true);
            auditSystemSettings.CollectSchema = auditedSystemNode.GetAttributeBool("CollectSchema", false);
        }

        private void ProcessTaskInfo(ActiveDirectorySettings settings)
        {
            TaskInfoUpdater taskInfoUpdater = new TaskInfoUpdater();
            taskInfoUpdater.UpdateTaskInfo(settings);
            Trace.TraceInformation("New task state is processed. The task is created:");
            Trace.TraceInformation(settings.TaskInfo.ToString());
        }
    }
}
