/*
 * Holds the parameters for generating one certificate: subject name, validity window, algorithm
 * OID, key length and a list of extensions. Every field is set once by the constructor and exposed
 * through read-only properties. The extension list is copied on construction and handed out only
 * as a read-only view. Clone builds a new instance through the constructor overload that takes an
 * ICertGenerationInfo.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Ellavan.Spa.Common.CertUtils
{
    public partial class CertGenerationInfo : ICertGenerationInfo, ICloneable
    {
        private readonly string subjectName;
        private readonly DateTime notBefore;
        private readonly DateTime notAfter;
        private readonly Oid cryptoAlgorithm;
        private readonly int keyLength;
        private List<X509Extension> extensions;

        public CertGenerationInfo(string subject, DateTime notBefore, DateTime notAfter, Oid cryptoAlgo, int keyLength, ICollection<X509Extension> extensions)
        {
            subjectName = subject;
            this.notBefore = notBefore;
            this.notAfter = notAfter;
            cryptoAlgorithm = cryptoAlgo;
            this.keyLength = keyLength;
            // Copying into a new list means later changes to the caller's collection do not reach
            // this instance; a null collection makes the List constructor throw
            // ArgumentNullException.
            this.extensions = new List<X509Extension>(extensions);
        }

        public string SubjectName { get { return subjectName; } }
        public DateTime NotBefore { get { return notBefore; } }
        public DateTime NotAfter { get { return notAfter; } }
        public Oid CryptoAlgorithm { get { return cryptoAlgorithm; } }
        public int KeyLength { get { return keyLength; } }
        /// <summary>
        /// Callers cannot add or remove entries through this view, but the X509Extension objects
        /// inside are the same instances held here.
        /// </summary>
        public ICollection<X509Extension> Extensions { get { return extensions.AsReadOnly(); } }

        public object Clone()
        {
            // The cast selects the constructor overload that takes an ICertGenerationInfo.
            return new CertGenerationInfo((ICertGenerationInfo)this);
        }
    }
}
