/*
 * Wraps one X509 certificate store and adds, finds and removes certificates in it. Each method
 * opens the store, does its work and closes it again, so no open state carries over between calls.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Ellavan.Auditing.Services.Certificates
{
    public sealed class CertificateStorage
    {
        readonly X509Store _store;

        /// <summary>
        /// Opens a store by a free-form name, where the other constructor takes a predefined
        /// StoreName.
        /// </summary>
        public CertificateStorage(StoreLocation location, string containerName)
        {
            _store = new X509Store(containerName, location);
        }

        public CertificateStorage(StoreLocation location, StoreName storeName)
        {
            _store = new X509Store(storeName, location);
        }

        /// <summary>
        /// Removes every certificate that matches searchPattern under findType, whatever findType
        /// is. When validOnly is true, only certificates that pass validation are matched. If
        /// nothing matches, the store is just closed and nothing changes.
        /// </summary>
        public void RemoveCertificateByDistinguishedName(string searchPattern,
            X509FindType findType, bool validOnly)
        {
            _store.Open(OpenFlags.ReadWrite);
            var findResult = _store.Certificates.Find(findType, searchPattern, validOnly);
           
            if(findResult.Count>0)
            {
                _store.RemoveRange(findResult);
                _store.Close();
            }
            else
            {
                _store.Close();
            }
        }



        public void AddCertificate(X509Certificate2 certificate)
        {
            _store.Open(OpenFlags.ReadWrite);
            _store.Add(certificate);
            _store.Close();
        }
        
        /// <summary>
        /// Returns true and fills certificates when at least one certificate matches. With no match
        /// it returns false, and certificates is an empty list, not null.
        /// </summary>
        public bool TryGetCertificates(string searchPattern,
            X509FindType findType, bool validOnly, out ICollection<X509Certificate2> certificates)
        {
            certificates = new List<X509Certificate2>();
            _store.Open(OpenFlags.ReadOnly);
            var findResult = _store.Certificates.Find(findType, searchPattern, validOnly);

            if(findResult.Count>0)
            {
                // Closing here is possible because Find has already returned its own collection,
                // which is enumerated after the store is closed.
                _store.Close();
                X509Certificate2Enumerator enumerator = findResult.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    X509Certificate2 currentCertificate = enumerator.Current;
                    certificates.Add(currentCertificate);
                }
                return true;
            }
            _store.Close();
            return false;
        }
    }
}
