/*
 * Adapts an X509Certificate2 to ICertificate. Construction captures its raw data and hash into a
 * CertificateInfo, and Thumbprint reads through to the certificate. Sign returns an RSA signature
 * over a SHA-1 hash of the message's UTF-16 bytes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    public class DefaultCertificate : ICertificate
    {
        private X509Certificate2 _cert;
        private readonly CertificateInfo _certificateInfo;

        public DefaultCertificate(X509Certificate2 xc)
        {
            _cert = xc;
            _certificateInfo = new CertificateInfo(xc.RawData, xc.GetCertHash());
        }

        public CertificateInfo CertificateInfo => _certificateInfo;

        public string Thumbprint => _cert.Thumbprint;

        public byte[] Sign(string message)
        {
            // The cast throws InvalidCastException when the private key is another type.
            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)this._cert.PrivateKey;
            SHA1Managed sha1 = new SHA1Managed();
            // UnicodeEncoding is little-endian UTF-16 and writes no byte order mark, so "A" hashes
            // as the bytes 41 00.
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] data = encoding.GetBytes(message);
            byte[] hash = sha1.ComputeHash(data);
            return rsaProvider.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));
        }
    }
}
