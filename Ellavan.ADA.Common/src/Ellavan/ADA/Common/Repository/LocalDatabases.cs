/*
 * Locates logon databases under a fixed subfolder of the repository path. GetLogonDatabase names
 * one database per server and creates the processed-logons folder if needed. GetLogonDatabases
 * only lists the files already there and does not create the folder.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Repository
{
    public class LocalDatabases
    {
        private string directory;
        private MembershipDatabases memberDatabases;

        public LocalDatabases(string repositoryPath)
        {            
            directory = Path.Combine(repositoryPath, UntranslatableRes.RetentionPropeties);
        }

        public IDatabase GetLogonDatabase(string server)
        {
            // The file name is built from a template with the server and the logon name part, so
            // each server maps to exactly one file.
            string dbFileName = string.Format(UntranslatableRes.STR_LOGON_DATABASE_FILE_TEMPLATE, server, UntranslatableRes.UserLogon);
            string parent = GetOrCreateLogonDirectory(directory, true);

            return new LocalDatabase(Path.Combine(parent, dbFileName));
        }

        public IEnumerable<IDatabase> GetLogonDatabases()
        {
            string parent = GetOrCreateLogonDirectory(directory, false);

            return FindDatabasesInFileSystem(parent);
        }

        private static IEnumerable<IDatabase> FindDatabasesInFileSystem(string directory)
        {
            List<IDatabase> databases = new List<IDatabase>();

            // A missing folder yields an empty list rather than an exception.
            if (Directory.Exists(directory))
                foreach (string file in Directory.GetFiles(directory, string.Format(UntranslatableRes.FilePattern, UntranslatableRes.UserLogon)))
                    databases.Add(new LocalDatabase(file));

            return databases;
        }

        private static string GetOrCreateLogonDirectory(string directory, bool createNew)
        {
            string result = Path.Combine(directory, UntranslatableRes.ProcessedLogons);

            // The folder is created only when asked; the path is returned either way.
            if (!Directory.Exists(result) && createNew)
                DirectoryHelper.CreateDirectory(result);

            return result;
        }
    }
}
