using System;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.FileServersCoreApi
{
    public partial class FileServersApiSitDataMatcher
    {
        /// <summary>
        /// The incremental upload: documents classified since the paging references of the last
        /// scan are added to the upload tables, then counts, paths and nested categories are
        /// updated and the API status is stored.
        /// </summary>
        private void UploadNewDataObjects(LastScanStatus lastScanStatus)
        {
            LogWriter.TraceInformation(DiscoveryScanProgress.Stage5);
            TableNamesAccessor.Update(DataDiscoveryUploadMode.IncrementalUpdate);

            using (DataClassificationWriter)
            using (var discoveryScanWriter = DiscoveryScanWriter)
            using (var categoriesCache = DataClassificationCategoriesCache)
            using (var folderClassificationsReader = FolderClassificationsReader)
            using (var newObjectsPathsCache = NewObjectsPathsCache)
            using (var requirementsDescriptor = DataObjectsRequirementsDescriptor)
            {
                DataClassificationWriter.Open();

                var sources = ReadSources();
                if (!AnySources(sources))
                {
                    return;
                }

                try
                {
                    MarkAlreadyExistedDataObjectDeleted(sources);

                    int uploadedCount;
                    using (new AcquiredFuncInvocation(DataClassificationWriter.BeginBulkCopy, EndBulkCopyIfNotCanceled))
                    {
                        var classes = ReadClasses().ToList();
                        uploadedCount = UploadNewItems(lastScanStatus, sources, classes.Select(x => x.ClassId).ToHashSet());
                        InsertMonitoringPlanItems(classes);
                        InsertProperties();
                        InsertFilters(sources);
                        DiscoveryScanInfoAccessor.Copy(DiscoveryScanWriter);
                    }

                    if (cancellationSource.IsCancellationRequested)
                    {
                        return;
                    }

                    FinishIncrementalUpload(uploadedCount);
                    UpdateNestedCategories();
                    WriteApiStatus();
                    ShrinkDatabase();
                }
                catch (Exception)
                {
                    this.Cancel();
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Progress texts of the file server API matcher's log.
    /// </summary>
    internal static class DiscoveryScanProgress
    {
        public const string Stage5 = "Uploading data classification from the classification API";
        public const string DataObjectRead = "Data objects read: {0}";
        public const string DataObjectUpload = "Data objects uploaded: {0}";
        public const string StageMissingMonitoringPlanFolderCheckCount = "Missing monitoring plan folders checked: {0}";
        public const string CleanningUpDatabase = "Cleaning up the database";
        public const string CleanningUpDatabaseDuration = "Cleaning up the database";
    }
}
