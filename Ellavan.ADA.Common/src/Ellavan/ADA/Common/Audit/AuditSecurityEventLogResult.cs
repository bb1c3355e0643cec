/*
 * Groups the values of a Security event log check. These include registry size and retention
 * values with their New counterparts, the measured log size and hours kept, action flags, an
 * exception flag, a controller name and an error text. All members are plain properties over
 * fields, with no validation and no coupling between them. The policy side of the same check lives
 * in a nested AuditSecurityEventLogPolicy, so one result object carries both registry and policy
 * values.
 */
namespace Ellavan.ADA.Common.Audit
{
    public class AuditSecurityEventLogResult
    {
        private bool _isFlagException;
        private bool _isSetToOlderThenAndBackup;
        private int _registryLogSizeMax;
        private bool _isClearEventLog;
        private bool _isCopyRegistryToPolicy;
        private bool _isFullEventLog;
        private bool _isRegistryRetention;
        /// <summary>
        /// Created eagerly so SecEventLogPolicy is not null on a fresh result. The setter stores
        /// the given reference without copying, so later changes through either holder are shared.
        /// AuditSecurityEventLogPolicy.Copy, by contrast, copies values.
        /// </summary>
        private AuditSecurityEventLogPolicy _secEventLogPolicy = new AuditSecurityEventLogPolicy();
        private bool _isRegistryLogSizeMax;
        private bool _isRegistrySettingsRight;
        /// <summary>
        /// Both strings start empty, not null.
        /// </summary>
        private string _error = string.Empty;
        private string _domainController = string.Empty;
        /// <summary>
        /// Start at -5 like the matching New values in AuditSecurityEventLogPolicy, while the other
        /// integers here start at 0.
        /// </summary>
        private int _registryLogSizeMaxNew = -5;
        private int _registryRetentionNew = -5;
        private int _eventLogSizeNow;
        private int _neededSizeForEventsLog;
        private int _registryRetention;
        private int _hoursSavedInLog;
        /// <summary>
        /// _isSetToAsNeeded and _isSetToOlderThenAndBackup are independent flags, and nothing here
        /// stops both from being true at once.
        /// </summary>
        private bool _isSetToAsNeeded;
        public int RegistryRetentionNew
        {
            get { return _registryRetentionNew; }
            set { _registryRetentionNew = value; }
        }

        public int RegistryLogSizeMaxNew
        {
            get { return _registryLogSizeMaxNew; }
            set { _registryLogSizeMaxNew = value; }
        }
        public AuditSecurityEventLogPolicy SecEventLogPolicy
        {
            get { return _secEventLogPolicy; }
            set { _secEventLogPolicy = value; }
        }

        public bool IsSetToAsNeeded
        {
            get { return _isSetToAsNeeded; }
            set { _isSetToAsNeeded = value; }
        }

        public bool IsSetToOlderThenAndBackup
        {
            get { return _isSetToOlderThenAndBackup; }
            set { _isSetToOlderThenAndBackup = value; }
        }

        public bool IsRegistrySettingsRight
        {
            get { return _isRegistrySettingsRight; }
            set { _isRegistrySettingsRight = value; }
        }

        public bool IsCopyRegistryToPolicy
        {
            get { return _isCopyRegistryToPolicy; }
            set { _isCopyRegistryToPolicy = value; }
        }

        public int EventLogSizeNow
        {
            get { return _eventLogSizeNow; }
            set { _eventLogSizeNow = value; }
        }

        public bool IsClearEventLog
        {
            get { return _isClearEventLog; }
            set { _isClearEventLog = value; }
        }

        /// <summary>
        /// Reads and writes _neededSizeForEventsLog, and callers must use the property name exactly
        /// as spelled here.
        /// </summary>
        public int NeenedSizeForEventsLog
        {
            get { return _neededSizeForEventsLog; }
            set { _neededSizeForEventsLog = value; }
        }

        public bool IsFullEventLog
        {
            get { return _isFullEventLog; }
            set { _isFullEventLog = value; }
        }

        public int HoursSavedInLog
        {
            get { return _hoursSavedInLog; }
            set { _hoursSavedInLog = value; }
        }

        public int RegistryRetention
        {
            get { return _registryRetention; }
            set { _registryRetention = value; }
        }

        public int RegistryLogSizeMax
        {
            get { return _registryLogSizeMax; }
            set { _registryLogSizeMax = value; }
        }

        public bool IsRegistryRetention
        {
            get { return _isRegistryRetention; }
            set { _isRegistryRetention = value; }
        }

        public bool IsRegistryLogSizeMax
        {
            get { return _isRegistryLogSizeMax; }
            set { _isRegistryLogSizeMax = value; }
        }

        public bool IsFlagException
        {
            get { return _isFlagException; }
            set { _isFlagException = value; }
        }

        public string DomainController
        {
            get { return _domainController; }
            set { _domainController = value; }
        }

        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
