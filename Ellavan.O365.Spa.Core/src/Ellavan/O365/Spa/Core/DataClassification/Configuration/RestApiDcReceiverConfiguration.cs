/*
 * Holds the account, password, domain and server URL for the REST API receiver, each starting as
 * an empty string, and gives value equality over those four strings. Equality and hashing read the
 * same four properties, so equal instances produce equal hash codes. Password carries MaskValue
 * from the reflection logger namespace.
 */
using Ellavan.Spa.Common.ReflectionLogger;
using System;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public class RestApiDcReceiverConfiguration : IRestApiDcReceiverConfiguration, IEquatable<IRestApiDcReceiverConfiguration>
    {
        private string _accountName = string.Empty;
        private string _password = string.Empty;
        private string _domain = string.Empty;
        private string _serverUrl = string.Empty;

        public RestApiDcReceiverConfiguration()
        {
        }

        /// <summary>
        /// A null source throws ArgumentException; otherwise all four properties are taken from it.
        /// </summary>
        public RestApiDcReceiverConfiguration(RestApiDcReceiverConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentException(nameof(configuration));
            Account = configuration.Account;
            Password = configuration.Password;
            Domain = configuration.Domain;
            ServerUrl = configuration.ServerUrl;
        }

        /// <summary>
        /// Compares each string with ==, which is ordinal and case-sensitive and treats two nulls
        /// as equal, so any implementation of the interface can match here.
        /// </summary>
        public bool Equals(IRestApiDcReceiverConfiguration other)
        {
            if (other != null
                && Account == other.Account
                && Password == other.Password
                && Domain == other.Domain
                && ServerUrl == other.ServerUrl)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
           if (obj == null)
                return false;
            // obj is typed object, so == compares references and an instance always equals itself.
            if (this == obj)
                return true;
            // The runtime types must match exactly, so through this override another
            // implementation of the interface is never equal, even when its four strings match.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((IRestApiDcReceiverConfiguration)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap instead of throwing on overflow, and a null
            // field adds 0 before the next multiply.
            unchecked
            {
                var hashCode = (Account != null ? Account.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Domain != null ? Domain.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServerUrl != null ? ServerUrl.GetHashCode() : 0);
                return hashCode;
            }
        }

        #region IRestApiDcReceiverConfiguration Members

        public string Account
        {
            get => _accountName;
            set => _accountName = value;
        }

        [MaskValue]
        public string Password
        {
            get => _password;
            set => _password = value;
        }

        public string Domain
        {
            get => _domain;
            set => _domain = value;
        }

        public string ServerUrl
        {
            get => _serverUrl;
            set => _serverUrl = value;
        }

        #endregion
    }
}
