/*
 * Holds one audited system's common settings within a container: feature flags,
 * summary-notification attachment options, the owning container's id and name, the summary report
 * recipients and the state-in-time settings. The constructor fixes the id and creates both the
 * recipients list and the StateInTimeSettings object, so each starts empty rather than null.
 * CopyFrom brings another instance's values into this one but keeps this instance's own list and
 * settings object, so references already handed out stay valid and see the new values.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AuditSystemCommonSettings 
    {
        public AuditSystemCommonSettings(Guid auditedSystemId)
        {
            Id = auditedSystemId;
            SummaryReportRecipients = new List<MailAddressInfo>();
            StateInTimeSettings = new StateInTimeSettings();
        }

        private Guid id;
        
        private bool autoAudit;
        
        private bool enabled;
        
        private bool agents;
        
        private bool membership;
        
        private bool logon;
        
        private bool scomIntegration;
        
        private bool attachDetailsAsCSV;
        
        private bool compressAttachments;

        private Guid containerId;

        private string containerName;

        /// <summary>
        /// Only this class or a subclass can set it; here it changes only in the constructor and in
        /// CopyFrom.
        /// </summary>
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

        public bool AutoAudit
        {
            get
            {
                return this.autoAudit;
            }
            set
            {
                this.autoAudit = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public bool Agents
        {
            get
            {
                return this.agents;
            }
            set
            {
                this.agents = value;
            }
        }

        public bool Membership
        {
            get
            {
                return membership;
            }
            set
            {
                membership = value;
            }
        }

        public bool Logon
        {
            get
            {
                return this.logon;
            }
            set
            {
                this.logon = value;
            }
        }

        public bool ScomIntegration
        {
            get
            {
                return this.scomIntegration;
            }
            set
            {
                this.scomIntegration = value;
            }
        }

        public bool AttachDetailsAsCSV
        {
            get
            {
                return this.attachDetailsAsCSV;
            }
            set
            {
                this.attachDetailsAsCSV = value;
            }
        }

        public bool CompressAttachments
        {
            get
            {
                return this.compressAttachments;
            }
            set
            {
                this.compressAttachments = value;
            }
        }

        public Guid ContainerId
        {
            get
            {
                return this.containerId;
            }
            set
            {
                this.containerId = value;
            }
        }

        public string ContainerName
        {
            get
            {
                return this.containerName;
            }
            set
            {
                this.containerName = value;
            }
        }

        /// <summary>
        /// Created by the constructor. The setter is protected, so outside code can change the
        /// list's contents but cannot replace the list.
        /// </summary>
        public List<MailAddressInfo> SummaryReportRecipients
        {
            get; protected set;
        }

        /// <summary>
        /// The setter is private, so the object made in the constructor is kept for the life of the
        /// instance, and CopyFrom writes its values into it.
        /// </summary>
        public StateInTimeSettings StateInTimeSettings 
        {
            get; private set; 
        }

        /// <summary>
        /// Enabled and Agents are not assigned here, so they keep this instance's values. A null
        /// settings argument throws NullReferenceException on the first assignment.
        /// </summary>
        public void CopyFrom(AuditSystemCommonSettings settings)
        {
            this.Id                     = settings.Id;
            this.AutoAudit              = settings.AutoAudit;
            this.Membership             = settings.Membership;
            this.Logon                  = settings.Logon;
            this.ScomIntegration        = settings.ScomIntegration;
            this.AttachDetailsAsCSV     = settings.AttachDetailsAsCSV;
            this.CompressAttachments    = settings.CompressAttachments;
            this.ContainerId            = settings.ContainerId;
            this.ContainerName          = settings.ContainerName;

            // Clear followed by AddRange replaces the contents of the existing list instead of
            // swapping in another list. The result holds exactly the source's entries, in the
            // source's order.
            this.SummaryReportRecipients.Clear();
            this.SummaryReportRecipients.AddRange(settings.SummaryReportRecipients);

            // The four state-in-time values are copied one by one into this instance's own object,
            // so the two instances do not share it.
            this.StateInTimeSettings.Enabled = settings.StateInTimeSettings.Enabled;
			this.StateInTimeSettings.EffectivePermissions = settings.StateInTimeSettings.EffectivePermissions;
            this.StateInTimeSettings.ImportDays = settings.StateInTimeSettings.ImportDays;
            this.StateInTimeSettings.IncrementalUpdate = settings.StateInTimeSettings.IncrementalUpdate;
        }
    }
}
