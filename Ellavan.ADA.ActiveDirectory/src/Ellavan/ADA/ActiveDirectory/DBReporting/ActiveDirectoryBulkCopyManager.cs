/*
 * Connects the Active Directory product to the reporting database's state-in-time sessions by
 * forwarding session queries and deletions to one BulkCopyManager keyed by ProductInfo.ProductId.
 * Every snapshot upload goes through the IEnumerable overload of UploadSession. The single-file
 * overloads wrap their file in a one-element SessionInfo array first. Each session is then handed
 * to a snapshot processor that writes it through an uploader context shared across the batch.
 * Uploads that share a configuration Id are serialized by a named SingleInstance lock held for the
 * whole batch.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ellavan.ADA.ActiveDirectory.DBReporting
{
  public class ActiveDirectoryBulkCopyManager : SitDatabaseManager
  {
    /// <summary>
    /// Built once from the configuration and used by every session query, deletion and upload
    /// context. It is also cast to SnapshotBulkCopyManager when the plain snapshot context is
    /// created.
    /// </summary>
    private readonly BulkCopyManager _bulkCopyManager;
    private readonly CommonContainerConfiguration _configuration;
    /// <summary>
    /// Handed unchanged to each snapshot processor created during an upload.
    /// </summary>
    private readonly System.Threading.ThreadPriority _threadPriority;

    public ActiveDirectoryBulkCopyManager(CommonContainerConfiguration configuration, System.Threading.ThreadPriority threadPriority)
    {
      this._bulkCopyManager = ADSitHelper.CreateBulkCopyManager(configuration);
      this._configuration = configuration;
      this._threadPriority = threadPriority;
    }

    public override DateTime GetZeroSessionDateTime()
    {
      return this._bulkCopyManager.GetZeroSessionFullDateTime(ProductInfo.ProductId);
    }

    public override IList<IConfRepSession> GetAvailableSessionsDateTime()
    {
      return (IList<IConfRepSession>) this._bulkCopyManager.GetAvailableSessions(ProductInfo.ProductId);
    }

    public override void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null)
    {
      this._bulkCopyManager.DeleteSession(session, ProductInfo.ProductId);
    }

    public override void DeleteZeroSession()
    {
      this._bulkCopyManager.DeleteZeroSession(ProductInfo.ProductId);
    }

    private string GetSettingsDirectory()
    {
      // The settings directory belongs to the repository built from the short-term archive path.
      // It is created on demand so the omit list providers built in UploadSession get an existing
      // directory.
      CommonRepository commonRepository = RepositoryFactory.CreateCommonRepository(RepositoryHelper.ConstructStaPath(this._configuration.CommonSettings.AuditArchive.ShortTermArchivePath));
      if (!Directory.Exists(commonRepository.SitUploaderSettingsDirectory))
        Directory.CreateDirectory(commonRepository.SitUploaderSettingsDirectory);
      return commonRepository.SitUploaderSettingsDirectory;
    }

    public override void UploadSession(IEnumerable<SessionInfo> sessions, DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
    {
      string settingsDirectory = this.GetSettingsDirectory();
      ISnapshotUploaderContext uploaderContex = null;
      // The lock name joins the import lock record with the configuration Id, so only uploads for
      // the same configuration wait on each other. The using block disposes it on every exit path,
      // including exceptions.
      using (SingleInstance singleInstance = new SingleInstance(string.Format("{0}_{1}", (object) EllavanLoggingRecords.SitImportLock, (object) (this._configuration.Id).ToString())))
      {
        Trace.TraceInformation("Waiting for the snapshot import lock.");
        singleInstance.MakeSingleInstance(-1);
        Trace.TraceInformation(EllavanLoggingRecords.UploadingAD);
        foreach (SessionInfo session1 in sessions)
        {
          SitOmitListProvider omitListProvider = new SitOmitListProvider(session1.ScopeSettings.Name, settingsDirectory);
          // Permission data is uploaded only when the scope's collector settings do not disable it
          // and effective permissions are enabled in the state-in-time settings. In every other
          // case the plain snapshot processor is used.
          bool disableSnaposhotPermissionUpload = new AdCollectorSettingsManager(this._configuration.CommonSettings.AuditArchive.ShortTermArchivePath, session1.ScopeSettings.Name).GetSettings().DisableSnaposhotPermissionUpload;
          ISnapshotProcessor snapshotProcessor;
          if (!disableSnaposhotPermissionUpload && this._configuration.AuditSystemSettings.StateInTimeSettings.EffectivePermissions)
          {
            // A context is reused while consecutive sessions need the same kind and is replaced
            // only when the kind changes. Example: sessions A and B with permissions, then C
            // without. This opens one permissions context for A and reuses it for B, then closes
            // it and opens a plain context for C.
            if (!(uploaderContex is SnapshotWithPermissionsUploaderContext))
            {
              if (uploaderContex != null && uploaderContex.IsOpen)
                uploaderContex.Close();
              uploaderContex = (ISnapshotUploaderContext) new SnapshotWithPermissionsUploaderContext(this._bulkCopyManager);
              uploaderContex.Open();
            }
            snapshotProcessor = (ISnapshotProcessor) new SitPermissionSnapshotProcessor(session1.ScopeSettings, uploaderContex, this._threadPriority, (IOmitListProvider) omitListProvider);
          }
          else
          {
            if (!(uploaderContex is Ellavan.Common.StateInTimeUpload.SnapshotUploaderContext))
            {
              if (uploaderContex != null && uploaderContex.IsOpen)
                uploaderContex.Close();
              uploaderContex = (ISnapshotUploaderContext) new Ellavan.Common.StateInTimeUpload.SnapshotUploaderContext((SnapshotBulkCopyManager) this._bulkCopyManager);
              uploaderContex.Open();
            }
            snapshotProcessor = (ISnapshotProcessor) new SitSnapshotProcessor(session1.ScopeSettings, uploaderContex, this._threadPriority, (IOmitListProvider) omitListProvider);
          }
          ActiveDirectoryBulkCopyManager.UploadSessionToDatabase(snapshotProcessor, session1.Snapshot, session, currentSession, cancellationToken);
          // Refreshed after every session because the same context may serve the next session in
          // the batch.
          uploaderContex.Refresh();
        }
        // With an empty sessions sequence no context was ever opened, so there is nothing to
        // close.
        if (uploaderContex == null)
          return;
        uploaderContex.Close();
      }
    }

    public override void UploadSession(ScopeCommonSettings item, string sessionFilePath, ICancellationToken cancellationToken = null)
    {
      // The session time is parsed from the file path itself, and uploads through this overload
      // are never marked as the current session.
      DateTime session = AD_Utils.ParseDateTime(sessionFilePath, string.Empty);
      this.UploadSession(item, sessionFilePath, session, false, cancellationToken);
    }

    public override void UploadSession(ScopeCommonSettings item, string sessionFilePath, DateTime session, bool currentSession, ICancellationToken cancellationToken = null)
    {
      // Wrapping the single file lets the batch overload's lock and context handling apply to
      // single uploads too.
      SessionInfo[] sessions = new SessionInfo[1]{ new SessionInfo(item, sessionFilePath) };
      this.UploadSession((IEnumerable<SessionInfo>) sessions, session, currentSession, cancellationToken);
    }

    /// <summary>
    /// Cancellation passes through unchanged so callers can tell it apart from failure. Any other
    /// exception is traced with its full text and rethrown inside a new exception. The new message
    /// is formatted from the original message, and the original is kept as the inner exception.
    /// </summary>
    private static void UploadSessionToDatabase(ISnapshotProcessor snapshotProcessor, string snapshotPath, DateTime recordSessionDateTime, bool currentSession, ICancellationToken cancellationToken)
    {
      Trace.TraceInformation(EllavanLoggingRecords.InformationSitImport, (object) snapshotPath);
      try
      {
        snapshotProcessor.SnapshotToDatabase(snapshotPath, recordSessionDateTime, currentSession, cancellationToken);
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception ex)
      {
        string message = ex.ToString();
        Trace.TraceError(message);
        throw new Exception(string.Format(EllavanLoggingRecords.ErrorADDatabaseSnapshotImport, (object) ex.Message), ex);
      }
    }

    public override bool ItemZeroSessionExists(string itemName)
    {
      return this._bulkCopyManager.IfItemZeroSessionExists(ProductInfo.ProductId, itemName);
    }

    public override bool ZeroSessionExists()
    {
      return this._bulkCopyManager.IfZeroSessionExists(ProductInfo.ProductId);
    }

    public override void InitializeDatabaseStoringSession()
    {
      this._bulkCopyManager.InitializeDatabaseStoringSession(ProductInfo.ProductId);
    }
  }
}
