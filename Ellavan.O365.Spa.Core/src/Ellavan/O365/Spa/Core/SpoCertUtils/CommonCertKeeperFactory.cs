/*
 * Describes how a new certificate is generated: the given subject and validity window, a 2048-bit
 * key size, an algorithm OID read from ResourceStrings, and one enhanced key usage extension whose
 * OID also comes from ResourceStrings. The SPO and Teams keeper factories inherit this method.
 */
namespace Ellavan.O365.Spa.Core.SpoCertUtils
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    using Ellavan.Spa.Common.CertUtils;

    public class CommonCertKeeperFactory
    {
        public static ICertGenerationInfo CreateCertGenerationInfo(
            string subject,
            DateTime notBefore,
            DateTime notAfter)
        {
            var serverAuth = new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid(ResourceStrings.GetString(977377753)) },
                false);
            return new CertGenerationInfo(
                subject,
                notBefore,
                notAfter,
                new Oid(ResourceStrings.GetString(977377777)),
                2048,
                new X509Extension[] { serverAuth });
        }
    }
}
