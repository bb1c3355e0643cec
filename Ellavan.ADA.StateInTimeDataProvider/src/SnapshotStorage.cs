/*
 * Reads archived domain snapshots and their metadata, and manages the local temporary folders they
 * are extracted to. Each read method creates a new long-term archive reader, and the scope
 * variants first resolve the container configuration from a GUID. Extraction paths nest as STA
 * path, temp directory name, temp root name, container GUID, UTC snapshot time and domain name.
 * Every path helper rebuilds the STA path from settings fetched from the config server. Cleanup
 * removes one container folder or the whole temp root, making up to three attempts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Time;


internal sealed class SnapshotStorage
{
    /// <summary>
    /// The configuration is resolved from the GUID first, then the reader filters snapshots by the
    /// scope settings.
    /// </summary>
    public static IEnumerable<ISnapshotInformation> ReadSnapshotsForScope(Guid containerGuid, ScopeCommonSettings scopeCommonSettings)
    {
        CommonContainerConfiguration containerConfiguration;
        {
            var reader = new ActiveDirectoryLongTermArchiveSnapshotReader();
            containerConfiguration = GetContainerConfiguration(containerGuid);

            return reader.ReadSnapshots(containerConfiguration, scopeCommonSettings);
        }
    }

    public static IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration containerConfiguration)
    {
        var reader = new ActiveDirectoryLongTermArchiveSnapshotReader();
        return reader.ReadSnapshots(containerConfiguration);
    }

    public static IEnumerable<SnapshotMetadataInfo> ReadSnapshotsMetadata(CommonContainerConfiguration containerConfiguration)
    {
        var reader = new ActiveDirectoryLongTermArchiveSnapshotReader();
        return reader.ReadSnapshotsMetadata(containerConfiguration);
    }

    public static IEnumerable<SnapshotMetadataInfo> ReadSnapshotsMetadataForScope(Guid containerGuid, ScopeCommonSettings scopeCommonSettings)
    {
        CommonContainerConfiguration containerConfiguration;
        {
            var reader = new ActiveDirectoryLongTermArchiveSnapshotReader();
            containerConfiguration = GetContainerConfiguration(containerGuid);

            return reader.ReadSnapshotsMetadata(containerConfiguration, scopeCommonSettings);
        }
    }

    /// <summary>
    /// The data source id is a fixed GUID from resources, the same one GetStaPath uses as its scope
    /// GUID.
    /// </summary>
    public static CommonContainerConfiguration GetContainerConfiguration(Guid containerGuid)
    {
        var containerId = containerGuid;
        Trace.TraceInformation(string.Format(ResourceStrings.GetString(-655393403), containerId));

        var dataSourceId = new Guid(ResourceStrings.GetString(-655396714));
        return new ContainerConfigurationReader(false).Read(containerId, dataSourceId);
    }

    /// <summary>
    /// The folder is named from the snapshot time in UTC underscore form. Directory.CreateDirectory
    /// creates any missing parents and succeeds if the folder already exists. The full path is
    /// returned.
    /// </summary>
    public static string CreateSnapshotDirectory(Guid containerId, DateTime snapshotDateTime, string domainName)
    {
        var snapshotDirectoryString = DateTimeFunctions.DateTimeToUtcUnderscoreString(snapshotDateTime);

        var delta = BuildSnapshotPath(containerId, snapshotDirectoryString, domainName);
        Directory.CreateDirectory(delta);

        return delta;
    }

    /// <summary>
    /// CreateSnapshotDirectory passes the domain name as the last segment. Path.Combine drops the
    /// earlier segments if a later one is rooted.
    /// </summary>
    public static string BuildSnapshotPath(Guid containerGuid, string snapshotDirectoryString,
        string azManStorePath)
    {
        string containerWithoutExtractedFilesFolder = GetTempPathFor(containerGuid.ToString());
        return Path.Combine(containerWithoutExtractedFilesFolder, snapshotDirectoryString, azManStorePath);
    }

    public static string GetTempPathFor(string containerId)
    {
        string containerPath = GetTempRootPath();
        return Path.Combine(containerPath, containerId);
    }

    public static string GetTempRootPath()
    {
        return Path.Combine(GetStaTempDirectory(), ResourceStrings.GetString(-655393327));
    }

    public static string GetStaTempDirectory()
    {
        return Path.Combine(GetStaPath(), UntranslatableRes.StaTempDirectoryName);
    }

    /// <summary>
    /// Each call queries the config server and builds fresh settings, so every path helper pays for
    /// this lookup.
    /// </summary>
    public static string GetStaPath()
    {
        var scopeGUID = new Guid(ResourceStrings.GetString(-655396714));
        var configServer = ConfigServerFactory.GetInstance();

        var settings = new CommonSettings();
        new CommonSettingsUpdaterAccumulated(scopeGUID,
                new CommonSettingsUpdater(configServer, scopeGUID))
            .UpdateCommonSettings(settings);

        var extractedFilesBasePath = RepositoryHelper.ConstructStaPath(settings.AuditArchive);
        return extractedFilesBasePath;
    }

    public static void CleanSnapshotDirectory(string containerId)
    {
        DeleteDirectoryWithRetry(GetTempPathFor(containerId));
    }

    public static void CleanTempDirectory()
    {
        DeleteDirectoryWithRetry(GetTempRootPath());
    }

    /// <summary>
    /// A missing folder is only logged, with no retry. Otherwise a recursive delete is tried up to
    /// three times, and exceptions are logged rather than thrown. Each failed attempt, including
    /// the third, is followed by a 3000 ms sleep, while success breaks out at once.
    /// </summary>
    public static void DeleteDirectoryWithRetry(string directoryPath)
    {
        if (Directory.Exists(directoryPath) == false)
        {
            Trace.TraceInformation(ResourceStrings.GetString(-655393337) + directoryPath);
            return;
        }

        var i = 0;
        for (; i < 3; i++)
        {
           
            try
            {
                var path = directoryPath;
                const bool value = true;
                Directory.Delete(path, value);

                Trace.TraceInformation(ResourceStrings.GetString(-655393254) + directoryPath);

                break;
            }
            catch (Exception e)
            {
                Trace.TraceInformation(e.Message);
            }
            Trace.TraceInformation(string.Format(ResourceStrings.GetString(-655393232), 3000));
            System.Threading.Thread.Sleep(3000);
        }

        // i reaches 3 only when no attempt succeeded and broke out of the loop.
        if (i == 3)
        {
            Trace.TraceError(ResourceStrings.GetString(-655393213));
        }

    }
}
