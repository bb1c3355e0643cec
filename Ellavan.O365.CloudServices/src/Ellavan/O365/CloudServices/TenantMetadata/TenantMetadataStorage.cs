/*
 * Keeps one tenant's metadata in an XML file and holds a global wait handle, named from the
 * managed object's id, around every load and save. Read first tries the tenant form, then falls
 * back to the domain form and rewrites it as a tenant container. The helper's reader and writer
 * are separate instances that share only the file path and the handle name.
 */
using System;
using System.Security;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using System.IO;

namespace Ellavan.O365.CloudServices.TenantMetadata
{
    public class TenantMetadataStorage : IObjectStorage<TenantMetadataContainer>
    {
        private readonly Guid managedObjectId;
        private readonly string filePath;
        private readonly SettingsFileBackupStorage<TenantMetadataContainer> metadataBackupStorage = new SettingsFileBackupStorage<TenantMetadataContainer>();
        private readonly SettingsFileBackupStorage<DomainMetadataContainer> domainMetadataBackupStorage = new SettingsFileBackupStorage<DomainMetadataContainer>();

        public TenantMetadataStorage(string filePath, Guid manangedObjectId)
        {
            this.managedObjectId = manangedObjectId;
            this.filePath = filePath;
        }

        public static readonly string MetadataFileName = "Metadata.xml";

        public TenantMetadataContainer Read()
        {
            // If neither form loads, this empty container is returned and nothing is written.
            TenantMetadataContainer data = new TenantMetadataContainer();

            // Read and Write use the same handle name, so a read-and-convert cannot interleave
            // with a Write for the same managed object.
            SynchronizationHelper.SynchronousRun(() =>
            {
                if (metadataBackupStorage.TryLoad(filePath, out var loaded))
                {
                    data = loaded;
                }
                else if (domainMetadataBackupStorage.TryLoad(filePath, out var domainMetadata))
                {
                    // Only the organizational unit carries over from the domain form; saving it in
                    // the tenant form makes the next Read take the first branch.
                    data = new TenantMetadataContainer { OrganizationalUnit = domainMetadata.OrganizationalUnit };
                    metadataBackupStorage.Save(filePath, data);
                }
            }, GetGLobalSyncEventName(managedObjectId, "ManagedObjectsStorage"), false);

            return data;
        }

        public void Write(TenantMetadataContainer item)
        {
            SynchronizationHelper.SynchronousRun(() => metadataBackupStorage.Save(filePath, item), GetGLobalSyncEventName(managedObjectId, "ManagedObjectsStorage"), false);
        }

        public void Dispose()
        {
        }

        private static string GetGLobalSyncEventName(Guid managedObjectId, string baseName)
        {
            // For baseName "ManagedObjectsStorage", the name passed on is "ManagedObjectsStorage-"
            // followed by the id's default string form.
            return SynchronizationHelper.CreateGlobalWaitHandleName($"{baseName}-{managedObjectId}");
        }

        /// <summary>
        /// The argument order differs from the constructor's, which takes the file first. For a
        /// directory "archive", the file is "archive" combined with "Metadata.xml".
        /// </summary>
        public static TenantMetadataStorage Create(Guid id, string filePath) => new TenantMetadataStorage(Path.Combine(filePath, MetadataFileName), id);
    }

    public class TenantMetadataStorageHelper
    {
        public static IObjectReader<TenantMetadataContainer> CreateMetadataReader(Guid managedObjectId, string shortTermArchivePath) => TenantMetadataStorage.Create(managedObjectId, shortTermArchivePath);
        public static IObjectWriter<TenantMetadataContainer> CreateMetadataWriter(Guid managedObjectId, string shortTermArchivePath) => TenantMetadataStorage.Create(managedObjectId, shortTermArchivePath);
    }
}
