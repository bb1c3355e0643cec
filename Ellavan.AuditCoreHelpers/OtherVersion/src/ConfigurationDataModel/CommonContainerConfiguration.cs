/*
 * Groups the configuration of one container for one audited system: common settings, reporting
 * settings, per-scope settings and the audited system's settings, all created empty in the
 * constructor. The container's name is not stored here; it is read from
 * AuditSystemSettings.ContainerName.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class CommonContainerConfiguration
    {
        /// <summary>
        /// Used only to build AuditSystemSettings, where it becomes that object's Id.
        /// </summary>
        private readonly Guid auditedSystemId;

        public CommonContainerConfiguration(Guid containerGuid, Guid auditedSystemId)
        {
            this.Id = containerGuid;
            this.auditedSystemId = auditedSystemId;
            this.CommonSettings = new CommonSettings();
            this.ReportingSettings = new ReportingSettings();
            this.ScopeCommonSettings = new List<ScopeCommonSettings>();
            this.AuditSystemSettings = new AuditSystemCommonSettings(this.auditedSystemId);
        }

        private Guid id;
        public Guid Id
        {
            get
            {
                return this.id;
            }
            protected set
            {
                this.id = value;
            }
        }

        public string Name
        {
            get
            {
                if (AuditSystemSettings != null)
                {
                    return AuditSystemSettings.ContainerName;
                }
                return null;
            }
        }

        public CommonSettings CommonSettings
        {
            get; private set;
        }
        
        public ReportingSettings ReportingSettings
        {
            get; private set;
        }

        public List<ScopeCommonSettings> ScopeCommonSettings
        {
            get; protected set;
        }

        public AuditSystemCommonSettings AuditSystemSettings
        {
            get; private set;
        }
    }
}
