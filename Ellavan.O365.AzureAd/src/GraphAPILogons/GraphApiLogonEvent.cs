/*
 * Holds one sign-in record as a serializable data object, mostly plain get/set properties over
 * private fields. The sign-in time is stored only as milliseconds since the Unix epoch;
 * SigninDateTime converts it through LogonDateTimeConvertor on every read, so it has no setter and
 * no field of its own. Unset fields keep their defaults: null strings, false flags and zero
 * numbers.
 */
using System;

using Ellavan.O365.AzureAd.GraphApiLogons.Converters;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    /// <summary>
    /// Serializable covers the private fields, so renaming or retyping a field changes the
    /// serialized shape.
    /// </summary>
    [Serializable]
    public class GraphApiLogonEvent
    {
        private string m_Id;
        private long m_SignInDateTime;
        private string m_UserDisplayName;
        private string m_UserPrincipalName;
        private string m_AppDisplayName;
        private string m_IpAddress;
        private bool m_LoginStatusSuccess;
        private LoginStatus m_LoginStatus;
        private string m_DeviceInformation;
        private string m_GeoLocationCity;
        private string m_GeoLocationState;
        private string m_Latitude;
        private string m_Longitude;
        private string m_GeoLocationCountry;
        private int m_SignInErrorCode;
        private string m_FailureReason;
        private string m_MfaResult;
        private string m_MfaAuthMethod;
        private string m_MfaAuthDetail;
        private bool m_MfaRequired;

        public string Id { get { return m_Id; } set { m_Id = value; } }
        /// <summary>
        /// Recomputed from the millisecond value each time and returned as UTC, e.g. 0 gives
        /// 1970-01-01 00:00:00 and 1000 gives one second later.
        /// </summary>
        public DateTime SigninDateTime { get { return LogonDateTimeConvertor.MillisecondsToDateTime(SigninDateTimeInMillis); } }
        public long SigninDateTimeInMillis { get { return m_SignInDateTime; } set { m_SignInDateTime = value; } }
        public string UserDisplayName { get { return m_UserDisplayName; } set { m_UserDisplayName = value; } }
        public string UserPrincipalName { get { return m_UserPrincipalName; } set { m_UserPrincipalName = value; } }
        public string AppDisplayName { get { return m_AppDisplayName; } set { m_AppDisplayName = value; } }
        public string IpAddress { get { return m_IpAddress; } set { m_IpAddress = value; } }
        /// <summary>
        /// LoginStatusSuccess and LoginStatus are separate fields, and setting one does not update
        /// the other.
        /// </summary>
        public bool LoginStatusSuccess { get { return m_LoginStatusSuccess; } set { m_LoginStatusSuccess = value; } }
        public LoginStatus LoginStatus { get { return m_LoginStatus; } set { m_LoginStatus = value; } }
        public string DeviceInformation { get { return m_DeviceInformation; } set { m_DeviceInformation = value; } } 
        public string GeoLocationCity { get { return m_GeoLocationCity; } set { m_GeoLocationCity = value; } }
        public string GeoLocationState { get { return m_GeoLocationState; } set { m_GeoLocationState = value; } }
        public string Latitude { get { return m_Latitude; } set { m_Latitude = value; } }
        public string Longitude { get { return m_Longitude; } set { m_Longitude = value; } }
        public string GeoLocationCountry { get { return m_GeoLocationCountry; } set { m_GeoLocationCountry = value; } }
        public int SigninErrorCode { get { return m_SignInErrorCode; } set { m_SignInErrorCode = value; } }
        public string FailureReason { get { return m_FailureReason; } set { m_FailureReason = value; } }
        public string MfaResult { get { return m_MfaResult; } set { m_MfaResult = value; } }
        public string MfaAuthMethod { get { return m_MfaAuthMethod; } set { m_MfaAuthMethod = value; } }
        public string MfaAuthDetail { get { return m_MfaAuthDetail; } set { m_MfaAuthDetail = value; } }
        public bool MfaRequired { get { return m_MfaRequired; } set { m_MfaRequired = value; } }
    }
}
