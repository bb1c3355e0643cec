/*
 * Prepares decompressed copies of a snapshot in a per-tenant temporary scope directory.
 * DecompressToTempIfNeeded reads the tenant organizational unit from metadata, then runs its work
 * through SnapshotTempSynchronizedExecutor keyed by that unit. The work decompresses the main
 * snapshot archive and then, optionally, its Teams and membership data files. Each file goes
 * through DecompressNeeded, which decompresses only when the target is missing or empty. Teams and
 * membership failures are logged and do not stop the main path from being returned.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.TempFile;
using Ellavan.Common;
using Ellavan.Common.Services.IO;
using Ellavan.O365.CloudServices.TenantMetadata;
using Trace = System.Diagnostics.Trace;

namespace Ellavan.O365.AzureAd.Snapshot
{
    class SnapshotTempManager
    {
        private readonly Guid _monitoringPlanId;
        private readonly string _tempArchivePath;
        /// <summary>
        /// Both decompression flags default to false, so by default only the main snapshot file is
        /// decompressed.
        /// </summary>
        private readonly bool _shouldDecompressTeams;
        private readonly bool _shouldDecompressMembership;


        public SnapshotTempManager(Guid monitoringPlanId, string temporaryArchivePath, bool shouldDecompressTeams = false, bool shouldDecompressMembership = false)
        {
            _monitoringPlanId = monitoringPlanId;
            _tempArchivePath = temporaryArchivePath;
            _shouldDecompressTeams = shouldDecompressTeams;
            _shouldDecompressMembership = shouldDecompressMembership;
        }


        public string DecompressToTempIfNeeded(ISnapshotInformation snapshot)
        {
            // The path manager locates this monitoring plan's tenant metadata. The organizational
            // unit read from it names the temp scope and keys the synchronized action.
            var pathManager = new RepositoryPathManager(_monitoringPlanId, _tempArchivePath, new AzureAdTenantRepositoryMapper(_tempArchivePath));
            string tenantOu;
            // The metadata storage is disposed as soon as the unit is read, before any
            // decompression starts.
            using (var metadataManager = TenantMetadataStorage.Create(_monitoringPlanId, pathManager.GetBaseManagedObjectPath()))
            {
                var metadataContainer = metadataManager.Read();
                tenantOu = metadataContainer.OrganizationalUnit;
            }

            // Set inside the action, so it stays null if the action does not run.
            string resultFile = null;
            SnapshotTempSynchronizedExecutor.ExecuteDecompressAction(tenantOu, () =>
            {
                // The temp copy keeps the archive's file name and is placed in the current scope
                // directory.
                var scopeTempDirectory = new TempRepositoryManager(_tempArchivePath, tenantOu, true).GetCurrentSnapshotDataScopeDirectoryPath();
                var filename = Path.GetFileName(snapshot.Name);
                var tempArchivePath = Path.Combine(scopeTempDirectory, filename);
                resultFile = tempArchivePath;
                DecompressNeeded(snapshot.Name, tempArchivePath);
                // Teams and membership each have their own try/catch, so one failing still lets
                // the other run and the main path be returned.
                if (_shouldDecompressTeams)
                {
                    try
                    {
                        DecompressTeams(snapshot, scopeTempDirectory);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError( Resources.CanNotDecompressTeams + e);
                    }
                }
                if (_shouldDecompressMembership)
                {
                    try
                    {
                        DecompressMembership(snapshot, scopeTempDirectory);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError( Resources.CanNotDecompressMemberships + e);
                    }
                }
            });
            return resultFile;
        }

        private static void DecompressTeams(ISnapshotInformation snapshot, string tempDatafileLocation)
        {
            var teamSnapshotDirectory = SnapshotRepositoryPathManager.GetTeamsDirectory( snapshot );
            // The target Teams directory is built from the temp scope directory and the snapshot
            // time, and each data file keeps its file name there.
            var teamSnapshotTempDirectory = SnapshotRepositoryPathManager.GetTeamsDirectory( tempDatafileLocation, snapshot.TimeOfSnapshot );
            var teamSnapshotManager = new TeamsSnapshotManager( teamSnapshotDirectory );
            foreach (var dataFile in teamSnapshotManager.GetAllDataFilesPaths())
            {
                var filename = Path.GetFileName( dataFile );
                var resultFilePath = Path.Combine( teamSnapshotTempDirectory, filename );
                DecompressNeeded( dataFile, resultFilePath );
            }
        }

        private static void DecompressMembership(ISnapshotInformation snapshot, string tempDatafileLocation)
        {
            var membershipSnapshotDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory( snapshot );
            var membershipSnapshotTempDirectory = SnapshotRepositoryPathManager.GetMembershipDirectory( tempDatafileLocation, snapshot.TimeOfSnapshot );
            var teamSnapshotManager = new MembershipSnapshotManager( membershipSnapshotDirectory );
            foreach ( var dataFile in teamSnapshotManager.GetAllFilesPaths())
            {
                var filename = Path.GetFileName( dataFile );
                var resultFilePath = Path.Combine( membershipSnapshotTempDirectory, filename );
                DecompressNeeded( dataFile, resultFilePath );
            }
        }

        private static void DecompressNeeded( string archivePath, string resultFilePath )
        {
            Trace.TraceInformation(Resources.CheckingTempFile + resultFilePath + Resources.ForPath + archivePath + Resources.Dots);
            // A missing target is decompressed, and so is an existing zero-length file. Any other
            // existing file is reused as is, without comparing it with the archive.
            if (!File.Exists(resultFilePath))
            {
                CompressedFile.DecompressTo(archivePath, resultFilePath, true);
            }
            else
            {
                var fileSize = new FileInfo(resultFilePath).Length;
                Trace.TraceInformation(String.Format(Resources.FileExist, fileSize));
                if (fileSize == 0)
                {
                    CompressedFile.DecompressTo(archivePath, resultFilePath, true);
                    return;
                }
                Trace.TraceInformation(Resources.TempExistReasonUsing + archivePath + Resources.ForTempPath + resultFilePath + Resources.Dots);
            }
        }
    }
}
