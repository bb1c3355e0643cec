/*
 * Pairs a certificate's raw bytes with its hash. The constructor rejects null for either array
 * with ArgumentNullException, and the properties return the stored arrays themselves.
 */
using System;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    public class CertificateInfo
    {
        private readonly byte[] _certValue;
        private readonly byte[] _certHash;

        public CertificateInfo(byte[] certValue, byte[] certHash)
        {
            if (certValue == null)
            {
                throw new ArgumentNullException(nameof(certValue));
            }
            if (certHash == null)
            {
                throw new ArgumentNullException(nameof(certHash));
            }

            _certValue = certValue;
            _certHash = certHash;
        }

        public byte[] CertValue => _certValue;

        public byte[] CertHash => _certHash;
    }
}
