/*
 * Builds a file-backed store of Subject records, kept as JSON text, and registers five named
 * lookup indexes on it, each keyed on a different identifier of the subject.
 */
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.MailboxPermissions
{
    public class GroupSubjectStorageFactory
    {
        /// <summary>
        /// Each constant names one index registered in Create, which pairs it with the property it
        /// keys on.
        /// </summary>
        public const string SidIndex = "sidmap";
        public const string IdentityIndex = "identitymap";
        public const string UserFriendlyNameIndex = "ufnmap";
        public const string UserPrincipalNameIndex = "upnmap";
        public const string ExchangeObjectIdIndex = "excidmap";

        public static FileDatabase<Subject> Create(string filePath)
        {
            FileDatabase<Subject> database = new FileDatabase<Subject>(filePath, GetSubjectSerializer());

            // The indexes are registered on the schema before the database is returned, so every
            // instance from Create has all five.
            database.Schema.CreateIndex(SidIndex, s => s.Sid);
            database.Schema.CreateIndex(IdentityIndex, s => s.Name);
            database.Schema.CreateIndex(UserFriendlyNameIndex, s => s.UserFriendlyName);
            database.Schema.CreateIndex(UserPrincipalNameIndex, s => s.UserPrincipalName);
            // ExchangeObjectId goes through ToString, so this index keys on its text form rather
            // than the raw value.
            database.Schema.CreateIndex(ExchangeObjectIdIndex, s => s.ExchangeObjectId.ToString());

            return database;
        }

        private static ISerializer<Subject> GetSubjectSerializer()
        {
            return new TextSerializer<Subject>(new JsonObjectTextConveter<Subject>());
        }
    }
}
