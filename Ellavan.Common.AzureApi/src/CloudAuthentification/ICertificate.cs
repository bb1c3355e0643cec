namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    /// <summary>
    /// Certificate used to authenticate the tool's app to the directory.
    /// </summary>
    public interface ICertificate
    {
        /// <summary>
        /// Information about the certificate.
        /// </summary>
        CertificateInfo CertificateInfo { get; }
        /// <summary>
        /// SHA1 thumbprint of the certificate.
        /// </summary>
        string Thumbprint { get; }
        /// <summary>
        /// Sign value with certificate.
        /// </summary>
        byte[] Sign(string message);
    }
}
