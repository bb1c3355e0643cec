/*
 * Builds readers, writers and dump listings for AzureAdChange dumps in a scope item's archive
 * folder. The Guid overloads turn the scope item id into its managed object folder through
 * DiffQueryRepositoryPathManager, then hand off to the string overloads or to
 * DefaultDumpsStorageFactory. The default reader and writer both use the binary serializer from
 * GetSerializer, so dumps written here can be read back here. CreateXmlDumpsWriter writes XML
 * files instead.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;
    using System.IO;

    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services.IO;
    using Ellavan.O365.AzureAdAuditDataModel;


    public class DiffQueryDumpsFactory
    {
        internal static DumpsReader<AzureAdChange> CreateDumpsReader(Guid id, string shortTermArchivePath, DateTime fromUtc, DateTime toUtc)
        {
            var directory = GetManagedObjectPath(id, shortTermArchivePath);
            // This overload reads from the managed object folder itself, without the policy
            // subfolder that the writer and the dump listing accept.
            return CreateDumpsReader(directory, fromUtc, toUtc);
        }

        internal static DumpsReader<AzureAdChange> CreateDumpsReader(string shortTermArchivePath, DateTime fromUtc, DateTime toUtc)
        {
            return DefaultDumpsStorageFactory<AzureAdChange>.CreateDumpsReader(shortTermArchivePath, GetSerializer(), fromUtc, toUtc);
        }

        internal static DumpsWriter<AzureAdChange> CreateDumpsWriter(Guid id, string shortTermArchivePath, string poliySubpath = "")
        {
            var directory = GetManagedObjectPath(id, shortTermArchivePath);
            // An empty subpath leaves the directory unchanged in Path.Combine.
            return DefaultDumpsStorageFactory<AzureAdChange>.CreateDumpsWriter(Path.Combine(directory, poliySubpath), GetSerializer());
        }

        internal static IDumpsFileInfoProvider GetRepositoryManagerAllDumps(Guid id, string shortTermArchivePath, string poliySubpath = "")
        {
            var directory = GetManagedObjectPath(id, shortTermArchivePath);
            // The MinValue to MaxValue range lists dumps from every time.
            return DefaultDumpsStorageFactory<AzureAdChange>.GetDumpsFileInfoProvider(Path.Combine(directory, poliySubpath), DateTime.MinValue, DateTime.MaxValue);
        }
        public static DumpsWriter<AzureAdChange> CreateXmlDumpsWriter(Guid managedObjectId, string shortTermArchivePath)
        {
            var directory = GetManagedObjectPath(managedObjectId, shortTermArchivePath);
            return CreateXmlDumpsWriter(directory);
        }

        public static DumpsWriter<AzureAdChange> CreateXmlDumpsWriter(string directory)
        {
            var serializer = new XmlObjectSerializer<AzureAdChange>();

            // These dumps use an XML serializer, not the binary one that the readers in this class
            // are built with.
            return new DumpsWriter<AzureAdChange>(serializer, new DumpTimeFileManager(directory, "xml"));
        }

        private static string GetManagedObjectPath(Guid scopeItemId, string shortTermArchivePath)
        {
            // A new path manager is created on each call, so nothing is cached between calls.
            var pathManager = new DiffQueryRepositoryPathManager(scopeItemId, shortTermArchivePath);
            var managedObjectPath = pathManager.GetManagedObjectPath();
            return managedObjectPath;
        }

        public static ISerializer<AzureAdChange> GetSerializer()
        {
            return new BinarySerializer<AzureAdChange>();
        }
    }
}
