/*
 * Holds a certificate name and its validity window. The values are fixed at construction and
 * stored as given, without checks. ExpirationDate returns the endDate constructor argument.
 */
namespace Ellavan.O365.ExchangeAuditServices
{
    using System;

    public sealed class CertificateRequest
    {
        private readonly string certificateName;
        private readonly DateTime startDate;
        private readonly DateTime endDate;

        public CertificateRequest(string certificateName, DateTime startDate, DateTime endDate)
        {
            this.certificateName = certificateName;
            this.startDate = startDate;
            this.endDate = endDate;
        }

        public string CertificateName
        {
            get { return this.certificateName; }
        }

        public DateTime StartDate
        {
            get { return this.startDate; }
        }

        public DateTime ExpirationDate
        {
            get { return this.endDate; }
        }
    }
}
