/*
 * Extends the common Active Directory settings with group policy settings. The constructor creates
 * audit system settings keyed by the group policy audited-system GUID and a new state-in-time
 * settings object; both properties have private setters, so only this class assigns them.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
// 011 has a StateInTimeSettings too; the configuration server's updater fills this one (as in 006).
using StateInTimeSettings = Ellavan.AuditCoreHelpers.ConfigurationDataModel.StateInTimeSettings;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Stores ADA GroupPolicy settings.
    /// </summary>
    public class GroupPolicySettings : ActiveDirectoryCommonSettings
    {        
        public static readonly Guid GroupPolicyAuditedSystemGuid = new Guid("E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C");

        private AuditSystemCommonSettings _auditSystemSettings;        
        public AuditSystemCommonSettings AuditSystemSettings
        {
            get
            {
                return _auditSystemSettings;
            }

            private set
            {
                _auditSystemSettings = value;
            }
        }

        /// <summary>
        /// The base class reads the common audit system settings through this override, so it
        /// returns the group policy instance created in the constructor.
        /// </summary>
        public override AuditSystemCommonSettings AuditSystemCommonSettings
        {
            get
            {
                return this.AuditSystemSettings;
            }
        }

        private StateInTimeSettings _stateInTimeSettings;

        public StateInTimeSettings StateInTimeSettings
        {
            get { return _stateInTimeSettings; }

            private set { _stateInTimeSettings = value; }
        }

        public GroupPolicySettings()
        {
            AuditSystemSettings = new AuditSystemCommonSettings(GroupPolicyAuditedSystemGuid);
            StateInTimeSettings = new StateInTimeSettings();
        }
    }
}
