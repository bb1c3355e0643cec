/*
 * Data contracts that DataContractJsonSerializer fills from sign-in report JSON. Each property
 * maps one lowercase JSON key to a backing field. Keys missing from the input leave that field at
 * its default: null for strings and nested objects, 0 for numbers, false for booleans.
 * LogonEventRestricted reuses every LogonEvent member and adds a target tenant and a string login
 * error code.
 */
using System.Runtime.Serialization;


namespace Ellavan.Common.AzureApi.GraphApi.GraphReports
{
    /// <summary>
    ///  <code>LogonEvent</code> class represents the single log on event for the office 365
    /// </summary>
    [DataContract]
    public class LogonEvent
    {
        private string _id;
        /// <summary>
        /// Kept as the raw string from the JSON; nothing here parses it or checks it against
        /// SigninDateTimeInMillis.
        /// </summary>
        private string _signinDateTime;

        /// <summary>
        /// A numeric timestamp read as a long. It stays 0 when the key is absent, which cannot be
        /// told apart from a real zero.
        /// </summary>
        private long _signinDateTimeInMillis;
        private string _userDisplayName;
        private string _userPrincipalName;
        private string _userId;
        private string _appId;
        private string _appDisplayName;
        private string _ipAddress;
        private string _loginStatus;
        private string _deviceInformation;
        /// <summary>
        /// Nested contracts, deserialized as GeoPoint and Location objects; they stay null when the
        /// JSON omits them.
        /// </summary>
        private GeoPoint _geoCoordinates;
        private Location _location;
        /// <summary>
        /// Numeric error code; a missing key reads as 0. The restricted subclass carries a separate
        /// string LoginErrorCode.
        /// </summary>
        private int _signinErrorCode;
        private string _failureReason;
        private string _mfaResult;
        /// <summary>
        /// A missing key reads as false, so absence and an explicit false look the same.
        /// </summary>
        private bool _mfaRequired;
        private string _mfaAuthMethod;
        private string _mfaAuthDetail;
        /// <summary>
        /// Kept as a plain int; a missing key yields 0.
        /// </summary>
        private int _dataSource;

        /// <summary>
        /// Each DataMember Name must match the JSON key exactly, including case, or the value is
        /// silently left at its default.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        [DataMember(Name = "signinDateTime")]
        public string SigninDateTime
        {
            get { return _signinDateTime; }
            set { _signinDateTime = value; }
        }

        [DataMember(Name = "signinDateTimeInMillis")]
        public long SigninDateTimeInMillis
        {
            get { return _signinDateTimeInMillis; }
            set { _signinDateTimeInMillis = value; }
        }

        [DataMember(Name = "userDisplayName")]
        public string UserDisplayName
        {
            get { return _userDisplayName; }
            set { _userDisplayName = value; }
        }

        [DataMember(Name = "userPrincipalName")]
        public string UserPrincipalName
        {
            get { return _userPrincipalName; }
            set { _userPrincipalName = value; }
        }

        [DataMember(Name = "userId")]
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember(Name = "appId")]
        public string AppId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        [DataMember(Name = "appDisplayName")]
        public string AppDisplayName
        {
            get { return _appDisplayName; }
            set { _appDisplayName = value; }
        }

        [DataMember(Name = "ipAddress")]
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        [DataMember(Name = "loginStatus")]
        public string LoginStatus
        {
            get { return _loginStatus; }
            set { _loginStatus = value; }
        }

        [DataMember(Name = "deviceInformation")]
        public string DeviceInformation
        {
            get { return _deviceInformation; }
            set { _deviceInformation = value; }
        }

        [DataMember(Name = "geoCoordinates")]
        public GeoPoint GeoCoordinates
        {
            get { return _geoCoordinates; }
            set { _geoCoordinates = value; }
        }

        [DataMember(Name = "location")]
        public Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        [DataMember(Name = "signinErrorCode")]
        public int SigninErrorCode
        {
            get { return _signinErrorCode; }
            set { _signinErrorCode = value; }
        }

        [DataMember(Name = "failureReason")]
        public string FailureReason
        {
            get { return _failureReason; }
            set { _failureReason = value; }
        }

        [DataMember(Name = "mfaResult")]
        public string MfaResult
        {
            get { return _mfaResult; }
            set { _mfaResult = value; }
        }

        [DataMember(Name = "mfaRequired")]
        public bool MfaRequired
        {
            get { return _mfaRequired; }
            set { _mfaRequired = value; }
        }

        [DataMember(Name = "mfaAuthMethod")]
        public string MfaAuthMethod
        {
            get { return _mfaAuthMethod; }
            set { _mfaAuthMethod = value; }
        }

        [DataMember(Name = "mfaAuthDetail")]
        public string MfaAuthDetail
        {
            get { return _mfaAuthDetail; }
            set { _mfaAuthDetail = value; }
        }

        [DataMember(Name = "dataSource")]
        public int DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }
    }

    /// <summary>
    /// Inherits every LogonEvent data member, so one instance reads the base keys plus the two
    /// below.
    /// </summary>
    [DataContract]
    public class LogonEventRestricted : LogonEvent
    {
        private string _targetTenantId;
        /// <summary>
        /// Kept as a string, unlike the int SigninErrorCode of the base class.
        /// </summary>
        private string _loginErrorCode;

        [DataMember(Name = "targetTenantId")]
        public string TargetTenantId
        {
            get { return _targetTenantId; }
            set { _targetTenantId = value; }
        }

        [DataMember(Name = "loginErrorCode")]
        public string LoginErrorCode
        {
            get { return _loginErrorCode; }
            set { _loginErrorCode = value; }
        }
    }
}
