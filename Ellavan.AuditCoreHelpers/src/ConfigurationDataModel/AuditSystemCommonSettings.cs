/*
 * Holds one audited system's settings within a container: feature flags, the owning container's id
 * and name, summary report recipients and state-in-time options. The constructor sets the audited
 * system id and creates the recipient list and StateInTimeSettings, so neither starts null.
 * CopyFrom then overwrites values in place from another instance.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AuditSystemCommonSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditSystemCommonSettings"/> class.
        /// </summary>
        /// <param name="auditedSystemId">The audited system id.</param>
        public AuditSystemCommonSettings(Guid auditedSystemId)
        {
            Id = auditedSystemId;
            // Created here because CopyFrom calls Clear and AddRange on it and would throw if it
            // were null.
            SummaryReportRecipients = new List<MailAddressInfo>();
            StateInTimeSettings = new StateInTimeSettings();
        }

        public Guid Id { get; protected set; }

        public bool AutoAudit { get; set; }

        public bool Enabled { get; set; }

        public bool Agents { get; set; }

        public bool Membership { get; set; }

        public bool Logon { get; set; }

        public bool ScomIntegration { get; set; }

        public bool AttachDetailsAsCSV { get; set; }

        public bool CompressAttachments { get; set; }

        public Guid ContainerId { get; set; }

        public string ContainerName { get; set; }

        public List<MailAddressInfo> SummaryReportRecipients { get; protected set; }

        /// <summary>
        /// Get-only, so the instance built in the constructor stays for the object's lifetime, and
        /// CopyFrom copies its values one by one instead of replacing it.
        /// </summary>
        public StateInTimeSettings StateInTimeSettings { get; }

        /// <summary>
        /// Copies the settings from the input.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void CopyFrom(AuditSystemCommonSettings settings)
        {
            // Id is overwritten as well, so afterwards this object reports the source's audited
            // system id.
            this.Id = settings.Id;
            this.AutoAudit = settings.AutoAudit;
            this.Membership = settings.Membership;
            this.Logon = settings.Logon;
            this.ScomIntegration = settings.ScomIntegration;
            this.AttachDetailsAsCSV = settings.AttachDetailsAsCSV;
            this.CompressAttachments = settings.CompressAttachments;
            this.ContainerId = settings.ContainerId;
            this.ContainerName = settings.ContainerName;
            // Clearing first makes the copy replace the recipients instead of appending to them.
            // The added MailAddressInfo objects are the source's own instances, so a later edit to
            // one shows in both.
            this.SummaryReportRecipients.Clear();
            this.SummaryReportRecipients.AddRange(settings.SummaryReportRecipients);

            this.StateInTimeSettings.Enabled = settings.StateInTimeSettings.Enabled;
            this.StateInTimeSettings.EffectivePermissions = settings.StateInTimeSettings.EffectivePermissions;
            this.StateInTimeSettings.ImportDays = settings.StateInTimeSettings.ImportDays;
            this.StateInTimeSettings.IncrementalUpdate = settings.StateInTimeSettings.IncrementalUpdate;
        }
    }
}
