/*
 * Groups a container's configuration: common and reporting settings, per-scope settings and the
 * audited system's settings. One constructor builds empty defaults from a container id and an
 * audited system id. The other assembles supplied parts and reads both ids from the audited system
 * settings.
 */
using System.Collections.Generic;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class CommonContainerConfiguration
    {
        private readonly Guid _auditedSystemId;

        public Guid Id { get; protected set; }

        public CommonContainerConfiguration(Guid containerGuid, Guid auditedSystemId)
        {
            Id = containerGuid;
            _auditedSystemId = auditedSystemId;
            CommonSettings = new CommonSettings();
            ReportingSettings = new ReportingSettings();
            ScopeCommonSettings = new List<ScopeCommonSettings>();
            AuditSystemSettings = new AuditSystemCommonSettings(_auditedSystemId);
        }

        public CommonContainerConfiguration(
            CommonSettings commonSettings,
            ReportingSettings reportingSettings,
            ICollection<ScopeCommonSettings> scopeCommonSettings,
            AuditSystemCommonSettings auditSystemSettings)
        {
            // Both ids are read from auditSystemSettings, so a null argument throws here before
            // any property is assigned.
            Id = auditSystemSettings.ContainerId;
            _auditedSystemId = auditSystemSettings.Id;
            CommonSettings = commonSettings;
            ReportingSettings = reportingSettings;
            // The scope collection is copied into a new list, so later changes to the caller's
            // collection don't appear here. The other three parts are kept by reference.
            ScopeCommonSettings = new List<ScopeCommonSettings>(scopeCommonSettings);
            AuditSystemSettings = auditSystemSettings;
        }

        /// <summary>
        /// The container name held in the audited system settings (from the other copy, 160).
        /// </summary>
        public string Name => AuditSystemSettings?.ContainerName;

        public CommonSettings CommonSettings { get; }
        public ReportingSettings ReportingSettings { get; }
        public List<ScopeCommonSettings> ScopeCommonSettings { get; protected set; }
        public AuditSystemCommonSettings AuditSystemSettings { get; }
    }
}
