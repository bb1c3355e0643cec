namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    /// <summary>
    /// Information for finding certificate in DC Storage
    /// </summary>
    public class CertLocation
    {
        /// <summary>
        /// Both values are plain strings with no validation. A null or empty value is stored as is.
        /// </summary>
        private string _storeName;
        private string _serial;

        /// <summary>
        /// Name of the certificate store.
        /// See <see cref="System.Security.Cryptography.X509Certificates.X509Store"/> for more information.
        /// </summary>
        public string StoreName { get => _storeName; set => _storeName = value; }

        /// <summary>
        /// Serial number of certificate in DC Storage
        /// </summary>
        public string Serial { get => _serial; set => _serial = value; }
    }
}
