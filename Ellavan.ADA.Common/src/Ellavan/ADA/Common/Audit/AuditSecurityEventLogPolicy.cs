/*
 * Holds a snapshot of Security event log policy values, each number paired with flags for whether
 * it exists and whether it is set, plus state flags and an error text. Every member is a plain
 * read/write property over a backing field, with no validation. Copy overwrites all fourteen
 * fields from another instance. AuditSecurityEventLogResult creates an empty instance that callers
 * can fill field by field or all at once through Copy.
 */
namespace Ellavan.ADA.Common.Audit
{
    public class AuditSecurityEventLogPolicy
    {
        private bool _isExistPolicyLogSizeMax;
        private int _policyLogSizeMax;
        private bool _isPolicyLogSizeMax;
        private bool _isPolicyRetention;
        private int _policyRetention;
        /// <summary>
        /// Both New values start at -5 while every other integer here starts at 0, so a fresh
        /// instance can be told apart from one whose New value was set to 0.
        /// </summary>
        private int _policyLogSizeMaxNew = -5;
        private int _policyRetentionNew = -5;
        private bool _isExistPolicyRetentionDays;
        private int _policyRetentionDays;
        private bool _isExistPolicyRetention;
        private bool _isFindDCPolicy;
        /// <summary>
        /// The only flag that starts true, so a fresh instance reports an empty policy until a
        /// caller sets it false or Copy brings in false.
        /// </summary>
        private bool _isPolicyEmpty = true;
        private bool _isPolicySettingsRight;
        /// <summary>
        /// Starts as an empty string rather than null, so readers can use string members on Error
        /// without a null check unless someone assigns null.
        /// </summary>
        private string _error = string.Empty;
        public int PolicyLogSizeMaxNew
        {
            get { return _policyLogSizeMaxNew;	}
            set { _policyLogSizeMaxNew = value; }
        }
        public int PolicyRetentionNew
        {
            get { return _policyRetentionNew; }
            set { _policyRetentionNew = value; }
        }
        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }
        public bool IsPolicySettingsRight
        {
            get { return _isPolicySettingsRight; }
            set { _isPolicySettingsRight = value; }
        }
        public bool IsPolicyEmpty
        {
            get { return _isPolicyEmpty; }
            set { _isPolicyEmpty = value; }
        }
        public bool IsFindDCPolicy
        {
            get { return _isFindDCPolicy; }
            set { _isFindDCPolicy = value; }
        }
        public int PolicyRetentionDays
        {
            get { return _policyRetentionDays; }
            set { _policyRetentionDays = value; }
        }
        public bool IsExistPolicyRetentionDays
        {
            get { return _isExistPolicyRetentionDays; }
            set { _isExistPolicyRetentionDays = value; }
        }
        public bool IsExistPolicyRetention
        {
            get { return _isExistPolicyRetention; }
            set { _isExistPolicyRetention = value; }
        }
        public int PolicyRetention
        {
            get { return _policyRetention; }
            set { _policyRetention = value; }
        }
        public bool IsPolicyRetention
        {
            get { return _isPolicyRetention; }
            set { _isPolicyRetention = value; }
        }
        public int PolicyLogSizeMax
        {
            get { return _policyLogSizeMax; }
            set { _policyLogSizeMax = value; }
        }
        public bool IsExistPolicyLogSizeMax
        {
            get { return _isExistPolicyLogSizeMax; }
            set { _isExistPolicyLogSizeMax = value; }
        }
        public bool IsPolicyLogSizeMax
        {
            get { return _isPolicyLogSizeMax; }
            set { _isPolicyLogSizeMax = value; }
        }
        /// <summary>
        /// Overwrites every field of this instance with the values of selp and leaves selp
        /// untouched. selp must not be null, or the first read throws NullReferenceException.
        /// Writing through properties and the one direct field write behave the same, since no
        /// accessor has logic.
        /// </summary>
        public void Copy(AuditSecurityEventLogPolicy selp)
        {
            PolicyLogSizeMaxNew = selp.PolicyLogSizeMaxNew;
            _policyRetentionNew = selp._policyRetentionNew;
            IsPolicyLogSizeMax = selp.IsPolicyLogSizeMax;
            IsExistPolicyLogSizeMax = selp.IsExistPolicyLogSizeMax;
            PolicyLogSizeMax = selp.PolicyLogSizeMax;
            IsPolicyRetention = selp.IsPolicyRetention;
            PolicyRetention = selp.PolicyRetention;
            IsExistPolicyRetention = selp.IsExistPolicyRetention;
            IsExistPolicyRetentionDays = selp.IsExistPolicyRetentionDays;
            PolicyRetentionDays = selp.PolicyRetentionDays;
            IsFindDCPolicy = selp.IsFindDCPolicy;
            IsPolicyEmpty = selp.IsPolicyEmpty;
            IsPolicySettingsRight = selp.IsPolicySettingsRight;
            Error = selp.Error;
        }
    }
}
