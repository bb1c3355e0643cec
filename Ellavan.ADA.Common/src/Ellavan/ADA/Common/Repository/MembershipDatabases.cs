/*
 * Derives the current and archive membership-database locations under a local databases path, with
 * the archive folder nested inside the current one. It also copies the current database into the
 * archive under a name built from a dump time.
 */
using System;
using System.IO;


namespace Ellavan.ADA.Common.Repository
{
    public class MembershipDatabases
    {
        private readonly string currentMembershipDirectory;
        private readonly string archiveMembershipDirectory;
        
        public MembershipDatabases(string localDatabasesRepositoryPath)
        {
            currentMembershipDirectory = CommonDirectoryMethods.GetDirectoryName(localDatabasesRepositoryPath, "Current Databases");
            archiveMembershipDirectory = CommonDirectoryMethods.GetDirectoryName(currentMembershipDirectory, "Archive");
        }

        public string DatabasesArchiveDirectory
        {
            get { return archiveMembershipDirectory; }
        }

        public string ArchiveFilesExtention
        {
            get { return ".db"; }
        }

        public IDatabase GetCurrentMembershipDatabase()
        {
            return new LocalDatabase(Path.Combine(currentMembershipDirectory, ArchiveFilesExtention));
        }

        public IDatabase GetArchiveMembershipDatabase(DateTime dumpTime)
        {
            // Uses the same name construction as MoveCurrentDatabaseToArchive, so passing the same
            // dumpTime locates the copy made there.
            string name = dumpTime.ConstructFileName() + ".db";
            return new LocalDatabase(Path.Combine(archiveMembershipDirectory, name));
        }

        public void MoveCurrentDatabaseToArchive(DateTime dumpTime)
        {
            IDatabase currentDatabase = GetCurrentMembershipDatabase();
            if (File.Exists(currentDatabase.Name))
            {
                var name = dumpTime.ConstructFileName() + ".db";
                name = Path.Combine(archiveMembershipDirectory, name);
                // The current file is copied, not moved, and File.Copy without overwrite throws if
                // an archive with that name already exists.
                File.Copy(currentDatabase.Name, name);
            }
        }

    }
}
