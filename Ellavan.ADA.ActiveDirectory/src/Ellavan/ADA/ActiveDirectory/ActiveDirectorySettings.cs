using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common;
// 011 has a StateInTimeSettings too; the configuration server's updater fills this one.
using StateInTimeSettings = Ellavan.AuditCoreHelpers.ConfigurationDataModel.StateInTimeSettings;

namespace Ellavan.ADA.ActiveDirectory
{
    /// <summary>
    /// This class represents Active Directory's settings.
    /// </summary>
    public class ActiveDirectorySettings : ActiveDirectoryCommonSettings
    {
        /// <summary>
        /// AD audited system guid
        /// </summary>
        public static readonly Guid ActiveDirectoryAuditedSystemGuid = new Guid("8C63E732-B569-4357-91A6-3F29BB5E35D2");

        /// <summary>
        /// Ad audit system settings
        /// </summary>
        private ActiveDirectoryAuditSystemSettings auditSystemSettings;

        /// <summary>
        /// Both nested settings objects are created up front so callers never see them null after
        /// construction.
        /// </summary>
        public ActiveDirectorySettings()
        {
            AuditSystemSettings = new ActiveDirectoryAuditSystemSettings();
            StateInTimeSettings = new StateInTimeSettings();
        }

        /// <summary>
        /// Gets or sets the audit system settings.
        /// </summary>
        /// <value>
        /// The audit system settings.
        /// </value>
        public ActiveDirectoryAuditSystemSettings AuditSystemSettings
        {
            get => auditSystemSettings;
            set => auditSystemSettings = value;
        }

        /// <summary>
        /// Read-only: the instance created in the constructor is the only one this object holds.
        /// </summary>
        public StateInTimeSettings StateInTimeSettings { get; }

        /// <summary>
        /// Gets the audit system common settings.
        /// </summary>
        /// <value>
        /// The audit system common settings.
        /// </value>
        public override AuditSystemCommonSettings AuditSystemCommonSettings => AuditSystemSettings;
    }
}
