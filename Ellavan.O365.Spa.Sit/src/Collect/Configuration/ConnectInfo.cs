using System;
using System.Collections.Generic;
using System.Security;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    /// <summary>
    /// Connect information
    /// </summary>
    public class ConnectInfo : IDisposable
    {
        /// <summary>
        /// Holds the credentials and app identifiers for every authentication mode. Only the fields
        /// relevant to the chosen AuthMode need to be filled in.
        /// </summary>
        private string _userName;
        /// <summary>
        /// Password and CaClientSecret are SecureStrings owned by this instance and disposed in
        /// Dispose. SPAppClientSecret is a plain string and is not cleared.
        /// </summary>
        private SecureString _password;
        private string _application;
        private string _adminUrl;
        private string _cloudAppId;
        private string _cloudAppName;
        private AuthMode _authMode;
        private int _certExpireTime;
        private int _certExpireGap;
        private string _nativeAppId;
        private string _nativeAppName;
        private string _certAppId;
        private string _certAppName;
        private CommonAppMode _caMode;
        private string _caTenantName;
        private string _caAppId;
        private SecureString _caClientSecret;
        private string _spAppClientId;
        private string _spAppClientSecret;
        /// <summary>
        /// Starts as an empty dictionary, but the setter accepts null.
        /// </summary>
        private Dictionary<string, CertLocation> _customCertificates = new Dictionary<string, CertLocation>();
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConnectInfo()
        {
        }

        /// <summary>
        /// User
        /// </summary>
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        /// <summary>
        /// Secured password
        /// </summary>
        public SecureString Password
        {
            get => _password;
            set => _password = value;
        }

        /// <summary>
        /// Application Name
        /// </summary>
        public string Application
        {
            get => _application;
            set => _application = value;
        }

        /// <summary>
        /// Admin Url
        /// </summary>
        public string AdminUrl
        {
            get => _adminUrl;
            set => _adminUrl = value;
        }

        /// <summary>
        /// Cloud Audit Collector Azure Application Id
        /// </summary>
        public string CloudAppId
        {
            get => _cloudAppId;
            set => _cloudAppId = value;
        }

        /// <summary>
        /// Cloud Audit Collector Azure Application Name
        /// </summary>
        public string CloudAppName
        {
            get => _cloudAppName;
            set => _cloudAppName = value;
        }

        /// <summary>
        /// Auth Mode
        /// </summary>
        public AuthMode AuthMode
        {
            get => _authMode;
            set => _authMode = value;
        }

        /// <summary>
        /// Required only for app authentication turned on
        /// </summary>
        public string SPAppClientId
        {
            get => _spAppClientId;
            set => _spAppClientId = value;
        }

        /// <summary>
        /// Required only for app authentication turned on
        /// </summary>
        public string SPAppClientSecret
        {
            get => _spAppClientSecret;
            set => _spAppClientSecret = value;
        }

        /// <summary>
        /// Common Azure Application Id for authentication in certificate mode
        /// </summary>
        public string CertAppId
        {
            get => _certAppId;
            set => _certAppId = value;
        }

        /// <summary>
        /// Common Azure Application Name for authentication in certificate mode
        /// </summary>
        public string CertAppName
        {
            get => _certAppName;
            set => _certAppName = value;
        }

        /// <summary>
        /// Collection of certificates used in certificate mode
        /// </summary>
        public Dictionary<string, CertLocation> CustomCertificates
        {
            get => _customCertificates;
            set => _customCertificates = value;
        }

        /// <summary>
        /// Certificate expiration time
        /// </summary>
        public int CertExpired
        {
            get => _certExpireTime;
            set => _certExpireTime = value;
        }

        /// <summary>
        /// Certificate expiration gap
        /// </summary>
        public int CertExpiredGap
        {
            get => _certExpireGap;
            set => _certExpireGap = value;
        }

        /// <summary>
        /// User Azure Application Id for authentication in web mode
        /// </summary>
        public string NativeAppId
        {
            get => _nativeAppId;
            set => _nativeAppId = value;
        }

        /// <summary>
        /// User Azure Application Name for authentication in web mode
        /// </summary>
        public string NativeAppName
        {
            get => _nativeAppName;
            set => _nativeAppName = value;
        }

        public CommonAppMode CaMode
        {
            get => _caMode;
            set => _caMode = value;
        }

        public string CaTenantName
        {
            get => _caTenantName;
            set => _caTenantName = value;
        }
        public string CaAppId
        {
            get => _caAppId;
            set => _caAppId = value;
        }
        public SecureString CaClientSecret
        {
            get => _caClientSecret;
            set => _caClientSecret = value;
        }

        /// <summary>
        /// Disposes the secure strings in place. Instances that share this ConnectInfo, such as a
        /// converted AIC configuration, lose their secrets too. Disposing more than once is
        /// harmless because SecureString tolerates repeated disposal.
        /// </summary>
        public void Dispose()
        {
            Password?.Dispose();
            CaClientSecret?.Dispose();
        }
    }
}
