/*
 * Holds the state needed to manage state-in-time for one audited system: its id, a manager behind
 * IAuditedSystemStateInTimeManager and an update-command subscription. All three are plain
 * settable properties with no validation or logic, so whoever creates the service must assign them
 * before other code reads them.
 */
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAudit.StateInTime.UpdateNotifications;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit
{
    internal class AuditedSystemStateInTimeManagerService
    {
        private string _auditedSystemId;

        /// <summary>
        /// When AuditedSystemStateInTimeManagerService is created other handler have to provide following instances
        /// <para>AuditedSystemId</para>
        /// <para>AuditedSystemSitManager</para>
        /// </summary>
        public string AuditedSystemId
        {
            get { return _auditedSystemId; }
            set { _auditedSystemId = value; }
        }

        private IAuditedSystemStateInTimeManager _auditedSystemSitManager;

        public IAuditedSystemStateInTimeManager AuditedSystemSitManager
        {
            get { return _auditedSystemSitManager; }
            set { _auditedSystemSitManager = value; }
        }

        private UpdateStateInTimeCommandSubscription _updateSubscription;
        /// <summary>
        /// Settable by the creator like the other properties; nothing here subscribes, starts or
        /// disposes it, so its lifetime is managed outside this class.
        /// </summary>
        public UpdateStateInTimeCommandSubscription UpdateCommandSubscription
        {
            get { return _updateSubscription; }
            set { _updateSubscription = value; }
        }
    }
}
