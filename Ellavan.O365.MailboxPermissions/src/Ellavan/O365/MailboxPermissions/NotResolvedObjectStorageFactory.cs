/*
 * Creates a file-backed store of NotResolvedObject records saved as JSON text, and registers two
 * lookup indexes before returning it: one keyed by Name and one by the Id's string form.
 */
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.MailboxPermissions
{
    public class NotResolvedObjectStorageFactory
    {
        public const string NameMapIndex = "namemap";
        public const string IdMapIndex = "idmap";

        public static FileDatabase<NotResolvedObject> Create(string filePath)
        {
            var db = new FileDatabase<NotResolvedObject>(filePath, CreateSerializer());
            // Name reads Identity, so this index is keyed by the inherited Identity value.
            db.Schema.CreateIndex(NameMapIndex, r => r.Name);
            db.Schema.CreateIndex(IdMapIndex, r => r.Id.ToString());
            return db;
        }

        private static ISerializer<NotResolvedObject> CreateSerializer()
        {
            return new TextSerializer<NotResolvedObject>(new JsonObjectTextConveter<NotResolvedObject>());
        }
    }
}
