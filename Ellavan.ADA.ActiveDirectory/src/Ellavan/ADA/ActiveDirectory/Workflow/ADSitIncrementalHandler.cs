/*
 * Writes incremental Active Directory changes into the reporting database as state-in-time change
 * records. Process holds a synchronization handle keyed by the SQL Server instance, the database
 * and the AD workflow GUID. It continues only if a zero session already exists for the audited
 * system. It then builds the converters that turn raw changes into rows from real-time storage and
 * upload settings, drops changes whose paths are on the omit list, and sends the rest in portions
 * of 100 through UploadChangesToDatabase. Failures and cancellation are traced and not rethrown.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AuditDataModel;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Security;
using Ellavan.ADA.Workflow;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
  public class ADSitIncrementalHandler : IChangeHandler
  {    
    private IAuditSystemConfiguration _configuration;    
    private Repository _repo;         
    /// <summary>
    /// Trace format used for any non-cancellation failure in Process, with the exception object as
    /// its only argument.
    /// </summary>
    private readonly string _ErrorTracking = EllavanLoggingRecords.ErrorADDataBaseSnapshotIncremental;

    private readonly DateTime _timeOfSnapshot;
    private readonly ActiveDirectorySchema _schema;
    private string _containerName;
    private readonly ICancellationToken _cancellationToken;
    /// <summary>
    /// Passed to ChangesToDB, while _omitPathContainer filters whole changes before conversion.
    /// </summary>
    private readonly IOmitContainer _omitPropertiesContainer;
    private readonly IOmitContainer _omitPathContainer;

    public ADSitIncrementalHandler(string containerName, IAuditSystemConfiguration configuration, Repository repository,
      ActiveDirectorySchema schema, DateTime timeOfSnapshot, ICancellationToken cancellationToken)
    {
      this._containerName = containerName;
      this._configuration = configuration;
      this._repo = repository;        
      this._schema = schema;
      this._timeOfSnapshot = timeOfSnapshot;
      this._cancellationToken = cancellationToken;
      // Both omit containers come from the audited system name and the repository's uploader
      // settings directory, not from the container name.
      IOmitListProvider loveListProvider = new SitOmitListProvider(configuration.AuditedSystemName, repository.Common.SitUploaderSettingsDirectory);
      this._omitPropertiesContainer = loveListProvider.GetPropertiesContainer();
      this._omitPathContainer = loveListProvider.GetPathContainer();
    }

    public void Process(IEnumerable<IChange> changes)
    {
      Trace.TraceInformation(EllavanLoggingRecords.InformationADDatabaseSnapshotIncremental);
      // A null or empty sequence only writes the start, empty and completed trace records. No
      // database connection or lock is created.
      if (changes == null || !changes.Any<IChange>())
      {
        Trace.TraceInformation(EllavanLoggingRecords.InformationADDatabaseSnapshotIncrementalEmpty);
      }
      else
      {
        try
        {
          BulkCopyManager bulkCopyManager = new BulkCopyManager(DatabaseManager.CreateConnectionString(this._configuration.ReportingSettings), this._containerName, this._configuration.ContainerId, Ellavan.Common.Services.Impersonation.ImpersonationFactory.CreateSqlImpersonator(this._configuration.ReportingSettings.UserName, this._configuration.ReportingSettings.Password, this._configuration.ReportingSettings.WindowsAuthentication));
          SingleInstance singleInstance = CommonSitHelper.CreateSitSyncHandle(this._configuration.ReportingSettings.SqlServerInstance, this._configuration.ReportingSettings.Database, new Guid(ADConstants.AD_SYNCED_WORKFLOW_GUID));
          try
          {
            // Waits without a timeout for other holders of the same handle. The finally block
            // below disposes the handle whatever happens next.
            singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
            // Without a zero session for the audited system, the whole batch is skipped and only a
            // trace line is written.
            if (!bulkCopyManager.IfItemZeroSessionExists(ProductInfo.ProductId, SitDatabaseHelper.GetFullItemName(this._configuration.AuditedSystemName, (string) null)))
            {
              Trace.TraceInformation("Shapshot upload skipped.  First snapshot was not found for audited system " + this._configuration.AuditedSystemName);
            }
            else
            {
              RealTimeReadOnlyStorageHolder rtStorageHolder = PropertyValueStorageFactory.CreateRealTimeReadOnlyStorageHolder(this._configuration.AuditedSystemName, this._repo, this._timeOfSnapshot);
              SitUploadSettings settings = SitUploadSettingsManager.GetSettings();
              DomainDnsObject robj;
              if (!DomainDnsStorageHelper.TryGetDomainDnsObject(rtStorageHolder.TypeStorage, out robj))
              {
                Trace.TraceWarning(EllavanLoggingRecords.WarningCouldNotFindObjectInDBStorageByType);
                // When the domain DNS object is missing from storage, a default object is used.
                // The password age, lockout duration and domain details read below then come from
                // that default.
                robj = DomainDnsObject.CreateDefault();
              }
              IPwdExpiringPropertyCreator expiringPropertyCreator = null;
              // Any password expiring mode other than the two listed leaves the creator null.
              // Likewise, the locked-out creator stays null unless the mode is ByLockoutDuration.
              switch (settings.PwdExpiringMode)
              {
                case PwdExpiringMode.ByUserOnly:
                  expiringPropertyCreator = (IPwdExpiringPropertyCreator) new PwdExpiringCreatorByUserOnly();
                  break;
                case PwdExpiringMode.ByPwdMaxAge:
                  expiringPropertyCreator = (IPwdExpiringPropertyCreator) new PwdExpiringCreatorByMaxAge(robj.MaxPwdAgeRaw);
                  break;
              }
              ILockedOutPropertyCreator lockedOutPropertyCreator = null;
              if (settings.LockedOutMode == LockedOutMode.ByLockoutDuration)
                lockedOutPropertyCreator = (ILockedOutPropertyCreator) new LockedOutPropertyCreatorByDuration(robj.LockoutDurationRaw);
              SddlParser sddlParser = null;
              // A forest root domain resolves SID aliases against its own domain SID. Any other
              // domain uses the child-domain resolver built with the null SID.
              sddlParser = robj.IsForestRootDomain ? new SddlParser((ISidAliasResolver) new RootDomainSidAliasResolver(robj.Sid)) : new SddlParser((ISidAliasResolver) new ChildDomainSidAliasResolver(new SecurityIdentifier(WellKnownSidType.NullSid, (SecurityIdentifier) null)));
              IAdditionalPropertiesCreator additionalPropertiesCreator = (IAdditionalPropertiesCreator) new SitAdditionalPropertiesCreator(rtStorageHolder.Storage, rtStorageHolder.DistinguishedNameStorage, rtStorageHolder.ManagerUsersStorage, rtStorageHolder.OrganizationalUnitChildrenStorage, expiringPropertyCreator, lockedOutPropertyCreator, sddlParser, (Func<string, string>) null);
              ChangesToDB changesToDb = new ChangesToDB(this._timeOfSnapshot, this._configuration.AuditedSystemName, this._schema, rtStorageHolder, this._omitPropertiesContainer, additionalPropertiesCreator);
              // The changes session is initialized once, before the first portion is saved.
              bulkCopyManager.InitializeChangesStoringSession();
              // Example: 250 changes with none omitted are saved as portions of 100 and 100 inside
              // the loop, then the remaining 50 after it.
              int portionSize = 100;
              ADChanges portion = new ADChanges();
              int skippedCount = 0;
              foreach (IChange change in changes)
              {
                // Checked before every change, so cancellation can stop the upload between
                // portions or part-way through filling one. The resulting
                // OperationCanceledException is caught below and only traced.
                this._cancellationToken?.ThrowIfCancellationRequested();
                ADChangeElem adChangeElem = change as ADChangeElem;
                // A change is dropped when its path is on the omit list, or, for an ADChangeElem,
                // when its old or new object path is. An ADChangeElem whose object type is Error,
                // compared case-insensitively, is kept even then. A change that is not an
                // ADChangeElem has no type to compare, so it is always dropped when its path is
                // omitted.
                if (this._omitPathContainer.Contains(change.ObjectPath) || adChangeElem != null && (this._omitPathContainer.Contains(adChangeElem.strObjectPath) || this._omitPathContainer.Contains(adChangeElem.strObjectPath_New)))
                {
                  if (!string.Equals(adChangeElem?.strObjectType, "Error", StringComparison.OrdinalIgnoreCase))
                  {
                    TraceHelper.TraceVerbose(string.Format("Change skipped for path \"{0}\"", (object) change));
                    ++skippedCount;
                    continue;
                  }
                }
                portion.changes.Add(change);
                if (portion.changes.Count == portionSize)
                {
                  ADSitIncrementalHandler.UploadChangesToDatabase(portion, changesToDb, bulkCopyManager, this._cancellationToken);
                  // Clearing after each upload keeps the portion at no more than 100 changes and
                  // lets the same object be refilled.
                  portion.Clear();
                }
              }
              Trace.TraceInformation(string.Format("{0} changes skipped after omit list verification", (object) skippedCount));
              // Sends the final partial portion. When the count was an exact multiple of 100 the
              // portion is already empty and nothing is sent.
              if (portion.changes.Count > 0)
                ADSitIncrementalHandler.UploadChangesToDatabase(portion, changesToDb, (ConfRepGeneralWorkflow) bulkCopyManager, this._cancellationToken);
            }
          }
          finally
          {
            if (singleInstance != null)
              singleInstance.Dispose();
          }
        }
        catch (OperationCanceledException)
        {
          Trace.TraceInformation("Operation was cancelled");
        }
        catch (Exception ex)
        {
          // Any failure here is only traced, including one from opening the connection or
          // converting changes. Process returns normally, and the completion record is still
          // written.
          Trace.TraceError(this._ErrorTracking, (object) ex);
        }
      }
      Trace.TraceInformation(EllavanLoggingRecords.InformationADDatabaseSnapshotIncrementalCompleted);
    }

    private static void UploadChangesToDatabase(ADChanges changes, ChangesToDB changesToDb, ConfRepGeneralWorkflow confRepGeneralWorkflow, ICancellationToken cancellationToken)
    {
      Trace.TraceInformation(EllavanLoggingRecords.InformationADDatabaseSnapshotUploadingPortionIncremental, (object) changes.changes.Count);
      // The whole portion is converted before the save, so a conversion failure leaves that
      // portion unsaved while earlier portions stay saved.
      List<IConfRepChange> changesList = changesToDb.GetChangesList(changes);
      Trace.TraceInformation(EllavanLoggingRecords.UploadingPortionStart);
      confRepGeneralWorkflow.SaveChangesToDatabase(changesList, cancellationToken);
      Trace.TraceInformation(EllavanLoggingRecords.UploadingPortionComplete);
    }  
  }
}
