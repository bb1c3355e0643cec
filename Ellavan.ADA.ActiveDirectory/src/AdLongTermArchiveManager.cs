using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;

/// <summary>
/// Performs storing of scan results in long term archive.
/// </summary>
internal sealed class AdLongTermArchiveManager : LongTermArchiveManager
{
    private readonly CommonContainerConfiguration _containerConfiguration;
    private readonly Dictionary<string, SnapshotInformation> _sessionFiles;
    private LongTermArchiveManager _adSummaryLtaManager;
    private readonly DateTime _scanTime;

    /// <summary>
    /// Inits all necessary fields by values.
    /// </summary>
    /// <param name="containerConfiguration">Configurations which contains settings for LTA manager.</param>
    /// <param name="sessionFiles">Dictionary with information about LTA session file with key = scope name.</param>
    /// <param name="scanTime">Scan run date.</param>
    public AdLongTermArchiveManager(CommonContainerConfiguration containerConfiguration, Dictionary<string, SnapshotInformation> sessionFiles, DateTime scanTime) : base(containerConfiguration.CommonSettings.AuditArchive.UseCustomAccount,
            containerConfiguration.CommonSettings.AuditArchive.Account,
            containerConfiguration.CommonSettings.AuditArchive.Password, ResourceStrings.GetString(536768922))
    {
        _containerConfiguration = containerConfiguration;
        _sessionFiles = sessionFiles;
        _scanTime = scanTime;
    }

    /// <summary>
    /// Gets class name.
    /// </summary>
    /// <returns> Class name. </returns>
    public string GetArchiveTypeName() => GetType().Name;

    /// <summary>
    /// Copies the last collected snapshot for current scope to lta.
    /// </summary>
    /// <param name="scope">Collected ad scope.</param>
    /// <returns>True, if a new snapshot file for current scope exists, otherwise - false.</returns>
    public bool ArchiveLastSnapshot(ScopeCommonSettings scope)
    {
        var newSummaryDump = SnapshotRepositoryHelper.GetLastCollectedAdSnapshot(scope, this._containerConfiguration.CommonSettings.AuditArchive);
        // Any failed check returns false without copying and without running retention, because
        // the try block below is never reached.
        if (newSummaryDump == null || !SnapshotRepositoryHelper.IsSnapshotNew(scope.Name, newSummaryDump, (IDictionary<string, SnapshotInformation>)this._sessionFiles) || string.IsNullOrEmpty(newSummaryDump.Name) || !File.Exists(newSummaryDump.Name))
        {
            // The format placeholder is never filled, so the message is logged literally.
            Trace.TraceWarning(@"Unable to collect a Summary dump during collection. File name: {0}");
            return false;
        }

        // The target file name derives from the scan time, so two archives for one scope with the
        // same scan time map to the same path.
        var archivePath = Path.Combine(RepositoryHelper.CreateRepositoryPath(RepositoryHelper.ConstructLtaPath(this._containerConfiguration.CommonSettings.AuditArchive), scope.Name), ADSnaps_Shared_functions.ConstructFileName(this._scanTime));
        try
        {
            this.CopyFiles(newSummaryDump.Name, archivePath);
            return true;
        }
        finally
        {
            // Retention runs whether the copy succeeds or throws; a copy exception still
            // propagates to the caller after retention.
            this.DoSessionRetention(LongTermStorageRepository.Create(scope, this._containerConfiguration.CommonSettings.AuditArchive));
        }
    }

    /// <summary>
    /// Copies ad scan meta info file for current scope from temp folder to lta.
    /// </summary>
    /// <param name="metadata">Ad scan folder basic information to store in lta.</param>
    /// <param name="scope">Collected ad scope.</param>
    public void ArchiveSessionMetadata(SessionMetadata metadata, ScopeCommonSettings scope)
    {
        FileStream fs = null;
        var tempMetadataFile = string.Empty;
        try
        {
            // GetTempFileName creates an empty file first; the FileStream below overwrites it with
            // Create mode.
            var tempFile = Path.GetTempFileName();
            tempMetadataFile = tempFile;
            fs = new FileStream(tempMetadataFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            var serializer = new XmlObjectSerializer<SessionMetadata>();
            // The stream is closed before copying so the serialized content is flushed and the
            // file is not held open.
            using (fs)
            {
                serializer.Serialize(fs, metadata);
            }

            var archivePath = Path.Combine(RepositoryHelper.CreateRepositoryPath(RepositoryHelper.ConstructLtaPath(this._containerConfiguration.CommonSettings.AuditArchive), scope.Name), AD_Utils.ConstructFileName(this._scanTime) + ResourceStrings.GetString(536768868));
            this.CopyFiles(tempMetadataFile, archivePath);
        }
        catch (Exception e)
        {
            Trace.TraceError(string.Format("Unable to save AD Summary structure information archive directory '{0}': {1}", scope.Name, e));
        }
        finally
        {
            // Runs on every path; if GetTempFileName threw, the name is still empty.
            FileHelper.DeleteFileSafe(tempMetadataFile);
        }
    }

    private void DoSessionRetention(LongTermStorageRepository repository)
    {
        try
        {
            // The value is passed to a helper that converts months, despite the variable name.
            var retentionPeriodInDays = _containerConfiguration.CommonSettings.AuditArchive.RetentionPeriodForAuditedData;
            DateTime retentionDate = RetentionHelper.CreateRetentionDateFromMonths(retentionPeriodInDays, DateTime.UtcNow);
            repository.ActiveDirectory.DoRetention(retentionDate);
        }
        catch (Exception exception)
        {
            Trace.TraceWarning("Failed to apply retention policy: {0}", (object)exception);
        }
    }
}
