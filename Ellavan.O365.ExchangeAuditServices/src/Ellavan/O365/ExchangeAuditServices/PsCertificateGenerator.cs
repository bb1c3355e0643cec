/*
 * Implements the certificate generator contract by passing the request's name, start date and
 * expiration date to a PowerShell-based generator.
 */
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.Powershell.Exchange;

namespace Ellavan.O365.ExchangeAuditServices
{
    public class PsCertificateGenerator : ICertificateGenerator
    {
        /// <summary>
        /// A single generator instance serves every request made through this object.
        /// </summary>
        private readonly PowershellCertificateGenerator _psGenerator = new PowershellCertificateGenerator();

        public X509Certificate2 GenerateCertificate(CertificateRequest request)
        {
            return _psGenerator.GenerateCertificate(
                request.CertificateName, 
                request.StartDate, 
                request.ExpirationDate
                );
        }
    }
}
