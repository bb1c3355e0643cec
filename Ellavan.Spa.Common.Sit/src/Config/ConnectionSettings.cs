/*
 * Immutable, serializable record of connection details: an application name, an admin URL, a
 * numeric auth mode, a client id and secret pair, and name and id pairs for two further apps. The
 * constructor stores every argument as given, with no validation.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
    /// <summary>
    /// Serializable lets field-based serializers copy the private readonly fields, including the
    /// client secret, so any serialized copy of this object carries that secret.
    /// </summary>
    [Serializable]
    internal class ConnectionSettings
    {
        public string Application => m_Application;

        public string AdminUrl => m_AdminUrl;

        /// <summary>
        /// Kept as a raw int; nothing here maps it to named modes.
        /// </summary>
        public int AuthMode => m_AuthMode;

        public string SPAppClientId => m_SpAppClientId;

        public string SPAppClientSecret => m_SpAppClientSecret;

        public string CloudAppName => m_CloudAppName;

        public string CloudAppId => m_CloudAppId;

        public string NativeAppName => m_NativeAppName;

        public string NativeAppId => m_NativeAppId;

        /// <summary>
        /// Eight of the nine parameters are strings, so two swapped arguments still compile.
        /// </summary>
        public ConnectionSettings(string p_application, string p_adminUrl, int p_authMode, string p_spAppClientId, string p_spAppClientSecret, string p_cloudAppName, string p_cloudAppId, string p_nativeAppName, string p_nativeAppId)
        {
            m_Application = p_application;
            m_AdminUrl = p_adminUrl;
            m_AuthMode = p_authMode;
            m_SpAppClientId = p_spAppClientId;
            m_SpAppClientSecret = p_spAppClientSecret;
            m_CloudAppName = p_cloudAppName;
            m_CloudAppId = p_cloudAppId;
            m_NativeAppName = p_nativeAppName;
            m_NativeAppId = p_nativeAppId;
        }

        private readonly string m_Application;
        private readonly string m_AdminUrl;
        private readonly int m_AuthMode;
        // entity for SP hybrid to azure ad app settings
        private readonly string m_SpAppClientId;
        private readonly string m_SpAppClientSecret;
        private readonly string m_CloudAppName;
        private readonly string m_CloudAppId;
        private readonly string m_NativeAppName;
        private readonly string m_NativeAppId;
    }
}
