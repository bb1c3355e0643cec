/*
 * Keeps a GUID key in an XML file under a given directory, creating and saving a new key on the
 * first load.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.ExchangeOnline
{
    public class CredentialKeyIdManager
    {
        private readonly string path;
        private readonly ISettingsStorage<Guid> store = new SynchronizedSettingsFileStorage<Guid>(new SettingsFileBackupStorage<Guid>(), "CredentialKeyIdStorage");
        
        public CredentialKeyIdManager(string directory)
        {
            this.path = Path.Combine(directory, "CredentialKeyKey.xml");
        }

        /// <summary>
        /// The out key is always usable: when loading fails, a new GUID is generated and saved. The
        /// false result then tells the caller that the key is new.
        /// </summary>
        public bool TryLoad(out Guid key)
        {
            var result = this.store.TryLoad(this.path, out key);
            if (!result)
            {
                key = Guid.NewGuid();
                this.Save(key);
            }

            return result;
        }

        public void Save(Guid key)
        {
            this.store.Save(this.path, key);
        }
    }
}
