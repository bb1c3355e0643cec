/*
 * Opens a file-backed database of groups, stored as JSON text. It registers an index named by
 * IdentityMapIndex that keys each group by its Group.ObjectId, so lookups by object id must use
 * that index name.
 */
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.MsGraph.Storage
{
    public class Office365GroupStorageFactory
    {
        public const string IdentityMapIndex = "idmap";

        public static FileDatabase<Office365Group> Create(string filePath)
        {
            FileDatabase<Office365Group> database = new FileDatabase<Office365Group>(filePath, CreateSerializer());
            database.Schema.CreateIndex(IdentityMapIndex, (Office365Group group) => group.Group.ObjectId);
            return database;
        }

        private static ISerializer<Office365Group> CreateSerializer()
        {
            return new TextSerializer<Office365Group>(new JsonObjectTextConveter<Office365Group>());
        }
    }
}
