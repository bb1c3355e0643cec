/*
 * Holds the remote storage settings as an immutable value: whether a custom account is used, the
 * storage path, and that account's name and password. Equality and hashing cover all four fields.
 */
using System.Text;

namespace Ellavan.Common.Sit.Sessions.Configuration
{
    public class RemoteSessionsConfiguration
    {
        private readonly string _customAccountName;
        private readonly string _customAccountPassword;
        private readonly string _remoteStoragePath;
        private readonly bool _useCustomAccount;

        public RemoteSessionsConfiguration(bool useCustomAccount, string remoteStoragePath,
            string customAccountName, string customAccountPassword)
        {
            _useCustomAccount = useCustomAccount;
            _remoteStoragePath = remoteStoragePath;
            _customAccountName = customAccountName;
            _customAccountPassword = customAccountPassword;
        }

        public bool UseCustomAccount => _useCustomAccount;

        public string RemoteStoragePath => _remoteStoragePath;

        public string CustomAccountName => _customAccountName;

        [ReflectionLogger.MaskValue]
        public string CustomAccountPassword => _customAccountPassword;

        public override bool Equals(object obj)
        {
            var other = obj as RemoteSessionsConfiguration;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        protected bool Equals(RemoteSessionsConfiguration other)
        {
            // All four fields must match, with strings compared ordinally, so two configurations
            // that differ only in password are not equal.
            return UseCustomAccount == other.UseCustomAccount
                   && string.Equals(RemoteStoragePath, other.RemoteStoragePath)
                   && string.Equals(CustomAccountName, other.CustomAccountName)
                   && string.Equals(CustomAccountPassword, other.CustomAccountPassword);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing. With
            // UseCustomAccount true and all strings null the steps run 1, 397, 157609, 62570773,
            // since a null string adds 0.
            unchecked
            {
                var hashCode = UseCustomAccount.GetHashCode();
                hashCode = (hashCode * 397) ^ (RemoteStoragePath?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (CustomAccountName?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (CustomAccountPassword?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// This text masks the password, like the masked property.
        /// </summary>
        public override string ToString()
        {
            // Booleans print as True or False, so with name n and path p this reads {
            // UseCustomAccount = 'True' RemoteStoragePath = 'p' CustomAccountName = 'n'
            // CustomAccountPassword = '***' }.
            return new StringBuilder("{").Append(" ")
                .Append("UseCustomAccount = ").Append("'").Append(UseCustomAccount).Append("' ")
                .Append("RemoteStoragePath = ").Append("'").Append(RemoteStoragePath).Append("' ")
                .Append("CustomAccountName = ").Append("'").Append(CustomAccountName).Append("' ")
                .Append("CustomAccountPassword = ").Append("'").Append("***").Append("' ")
                .Append('}').ToString();
        }
    }
}
