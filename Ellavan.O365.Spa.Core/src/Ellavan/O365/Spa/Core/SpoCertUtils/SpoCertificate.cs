/*
 * Pairs an X509 certificate with the location of its private key for Azure AD authentication. It
 * exposes the raw certificate and its hash, a thumbprint made by Base64-encoding that hash, and
 * signing of UTF-8 text through SignHelper with the stored key location.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using Ellavan.Common.AzureApi.CloudAuthentification;
    using Ellavan.Common.AzureAd.Authentication;
    using Ellavan.Spa.Common.CertUtils;

    public class SpoCertificate : ICertificate
    {
        private X509Certificate2 certificate;

        private readonly IKeyStorageInfo keyStorageInfo;

        public SpoCertificate(X509Certificate2 certificate, IKeyStorageInfo keyStorageInfo)
        {
            this.certificate = certificate;

            // Copies the four key-storage values into a new KeyStorageInfo instead of keeping the
            // caller's instance.
            this.keyStorageInfo = new KeyStorageInfo(keyStorageInfo.KeyStorageProviderName, keyStorageInfo.KeyStorageProviderType,
                keyStorageInfo.ContainerName, keyStorageInfo.UseMachineStore);
        }

        public IKeyStorageInfo KeyStorageInfo => this.keyStorageInfo;

        /// <summary>
        /// A new CertificateInfo is built on every access from the certificate's raw bytes and
        /// hash.
        /// </summary>
        public CertificateInfo CertificateInfo => new CertificateInfo(this.certificate.RawData, this.certificate.GetCertHash());

        /// <summary>
        /// Base64 of the hash bytes, not the hex string that X509Certificate2.Thumbprint returns.
        /// </summary>
        public string Thumbprint => Base64Encoder.Encode(this.certificate.GetCertHash());

        public byte[] Sign(string message)
        {
            // A new SignHelper is created for each call, and the message is signed as its UTF-8
            // bytes.
            return new SignHelper(this.certificate, this.KeyStorageInfo).Sign(Encoding.UTF8.GetBytes(message));
        }
    }
}
