/*
 * Holds the settings for a classifier as plain get/set properties over private fields: two enable
 * flags, a user name, a host, a REST API switch, a receive timeout and retry settings. Enabled
 * starts true, EnabledForSearch and UseRestApi start false, and the timeout starts at one minute.
 * The parameterless constructor supplies a fresh RetryConfiguration, while the copy constructor
 * takes every property from another instance.
 */
using System;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public class ClassifierConfiguration : IClassifierConfiguration
    {
        private bool _enabled = true;
        private bool _enableForSearch;
        private string _classifierUserName;
        private string _classifierAzureTenantName;
        private bool _useRestApi = false;
        private TimeSpan _timeout = TimeSpan.FromMinutes(1);
        private RetryConfiguration _retryConfiguration;

        public ClassifierConfiguration()
        {
            RetryConfiguration = new RetryConfiguration();
        }

        /// <summary>
        /// A null source throws ArgumentException. This constructor does not chain to the
        /// parameterless one, so RetryConfiguration is the source's object by reference and both
        /// instances then share it.
        /// </summary>
        public ClassifierConfiguration(ClassifierConfiguration settings)
        {
            if (settings == null)
                throw new ArgumentException(nameof(settings));
            EnabledForSearch = settings.EnabledForSearch;
            Enabled = settings.Enabled;
            UseRestApi = settings.UseRestApi;
            ReceiveClassifiedPackTimeout = settings.ReceiveClassifiedPackTimeout;
            RetryConfiguration = settings.RetryConfiguration;
            UserName = settings.UserName;
            Host = settings.Host;
        }

        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool EnabledForSearch
        {
            get => _enableForSearch;
            set => _enableForSearch = value;
        }

        public string UserName
        {
            get => _classifierUserName;
            set => _classifierUserName = value;
        }

        public string Host
        {
            get => _classifierAzureTenantName;
            set => _classifierAzureTenantName = value;
        }

        public bool UseRestApi
        {
            get => _useRestApi;
            set => _useRestApi = value;
        }

        public TimeSpan ReceiveClassifiedPackTimeout
        {
            get => _timeout;
            set => _timeout = value;
        }

        public RetryConfiguration RetryConfiguration
        {
            get => _retryConfiguration;
            set => _retryConfiguration = value;
        }
    }
}
