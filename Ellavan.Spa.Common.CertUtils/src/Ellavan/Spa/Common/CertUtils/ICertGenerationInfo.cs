/*
 * Inputs for a self-signed certificate: subject common name, validity window, signature algorithm
 * OID, RSA key length in bits and extensions.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public interface ICertGenerationInfo
    {
        string SubjectName { get; }

        DateTime NotAfter { get; }

        DateTime NotBefore { get; }

        Oid CryptoAlgorithm { get; }

        int KeyLength { get; }

        ICollection<X509Extension> Extensions { get; }
    }
}
