/*
 * Contract for producing an X509 certificate from a certificate request.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ellavan.O365.ExchangeAuditServices
{
    public interface ICertificateGenerator
    {
        X509Certificate2 GenerateCertificate(CertificateRequest request);
    }
}
