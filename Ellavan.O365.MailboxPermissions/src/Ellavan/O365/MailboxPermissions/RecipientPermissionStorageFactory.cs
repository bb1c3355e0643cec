/*
 * Builds file-backed storage for recipient permission records, each stored as JSON text. Create
 * opens a file database whose schema indexes records by Identity. CreateWriter instead returns a
 * transactional writer that dumps records to the file and builds one binary map keyed by Identity.
 * Both use the same serializer and the same index name.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.Database;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
    public class RecipientPermissionStorageFactory
    {
        /// <summary>
        /// Used as the schema index name in Create and as the map storage name in CreateWriter, so
        /// both paths name the identity index the same way.
        /// </summary>
        public const string IdentityMapIndex = "idmap";

        public static FileDatabase<PSRecipientPermission> Create(string filePath)
        {
            var database = new FileDatabase<PSRecipientPermission>(filePath, GetSerializer());

            database.Schema.CreateIndex(IdentityMapIndex, x => x.Identity.ToString());

            return database;
        }

        public static ITransactionalWriter<PSRecipientPermission> CreateWriter(string filePath)
        {
            var identityMapCreator = new MapCreator<string, PSRecipientPermission>(GetIdentityKey, new DefaultBinaryMapStorage<string>(filePath, IdentityMapIndex));

            return new MultiMapedDumpTransactionaWriter<PSRecipientPermission>(filePath, GetSerializer(), new List<IMapCreator<PSRecipientPermission>> { identityMapCreator });

            // Local function used as the key selector, so every written record adds its Identity
            // string to the identity map.
            string GetIdentityKey(PSRecipientPermission item) => item.Identity;
        }

        private static ISerializer<PSRecipientPermission> GetSerializer()
        {
            return new TextSerializer<PSRecipientPermission>(new JsonObjectTextConveter<PSRecipientPermission>());
        }
    }
}
