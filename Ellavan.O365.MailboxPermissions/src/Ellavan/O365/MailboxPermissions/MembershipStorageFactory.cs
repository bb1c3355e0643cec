/*
 * Creates a file-backed store of Group records written with a binary serializer, and registers one
 * lookup index on it before returning it.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.MailboxPermissions
{
    public class MembershipStorageFactory
    {
        public const string GuidIndex = "sidmap";

        public static FileDatabase<Group> Create(string filePath)
        {
            var db = new FileDatabase<Group>(filePath, CreateSerializer());
            // Index keys are the Guid's string form, so lookups must use the same text format.
            db.Schema.CreateIndex(GuidIndex, r => r.Guid.ToString());
            return db;
        }

        private static ISerializer<Group> CreateSerializer()
        {
            return new BinarySerializer<Group>();
        }
    }
}
