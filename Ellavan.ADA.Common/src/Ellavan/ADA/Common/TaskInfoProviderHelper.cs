/*
 * Copies configuration values from settings objects onto task info, meta information, reporting
 * and state-in-time objects. Each method updates its target in place, and callers choose which
 * sections to apply. Only UpdateAuditArchive transforms a value, by building a path and expanding
 * environment variables in it. LoadReportingSettings takes the database version from meta settings
 * rather than from its reporting source.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common
{
  public class TaskInfoProviderHelper
    {
    public static void UpdateMain(CTaskInfo ti, ScopeCommonSettings scopeSettings)
    {
        ti.DomainName = scopeSettings.Name;
        ti.ScopeItemId = scopeSettings.Id;
        // DataProcessingAccount must already exist on ti; this method assigns into it and does not
        // create it.
        ti.DataProcessingAccount.UserName = scopeSettings.AccountInfo.UserName;
        ti.DataProcessingAccount.Password = scopeSettings.AccountInfo.Password;
    }

    public static void UpdateAuditedSystem(CTaskInfo ti, AuditSystemCommonSettings settings)
    {
        ti.MembershipDataCollectionEnabled = settings.Membership;
        ti.LogonSessionStorageEnabled = settings.Logon;
        ti.UseAgents = settings.Agents;
    }

    public static void UpdateAuditArchive(CTaskInfo ti, AuditArchiveSettings auditArchive)
    {
        // SavePath gets the constructed path with %VARIABLE% references expanded. Path below
        // receives auditArchive.Path as stored, unexpanded.
        ti.SavePath = Environment.ExpandEnvironmentVariables(Repository.RepositoryHelper.ConstructStaPath(auditArchive));
        // LongTermStorageSettings must already exist on ti, as only its members are assigned.
        ti.LongTermStorageSettings.UserName = auditArchive.Account;
        ti.LongTermStorageSettings.Password = auditArchive.Password;
        ti.LongTermStorageSettings.UseCustomCredentials = auditArchive.UseCustomAccount;
        ti.LongTermStorageSettings.Path = auditArchive.Path;
    }

    public static void UpdateEmail(CTaskInfo ti, EmailNotificationsSettings emailNotifications)
    {
        // Only delivery settings are copied: server, authentication flags, port, user name and
        // sender address.
        ti.SmtpServer = emailNotifications.SmtpServer;
        ti.SmtpAuthentication = emailNotifications.SmtpAuthentication;
        ti.Ssl = emailNotifications.Ssl;
        ti.ImplicitSsl = emailNotifications.ImplicitSsl;
        ti.UserName = emailNotifications.UserName;
        ti.SenderAddress = emailNotifications.SenderAddress;
        ti.PortNumber = emailNotifications.PortNumber;
    }

    /// <summary>
    /// Batch size and retry count, delay and multiplier are passed through as they are, with no
    /// range checks.
    /// </summary>
    public static void LoadMetaInformation(MetaInformation metaInformation, MetaSettings metaSettings)
    {
      metaInformation.ActivityRecordUploadBatchSize = metaSettings.ActivityRecordUploadBatchSize;
      metaInformation.AuditCoreCopyRetryCount = metaSettings.AuditCoreCopyRetryCount;
      metaInformation.AuditCoreCopyRetryDelayMilliseconds = metaSettings.AuditCoreCopyRetryDelayMilliseconds;
      metaInformation.AuditCoreCopyRetryDelayMultiplier = metaSettings.AuditCoreCopyRetryDelayMultiplier;
    }

    /// <summary>
    /// The fully qualified name marks the source as the configuration-model type, distinct from the
    /// target's ReportingSettings type.
    /// </summary>
    public static void LoadReportingSettings(ReportingSettings target, Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings source, MetaSettings metaSettings)
    {
      target.Enabled = source.Enabled;
      target.SqlServerInstance = source.SqlServerInstance;
      target.Database = source.Database;
      target.WindowsAuthentication = source.WindowsAuthentication;
      target.UserName = source.UserName;
      target.Password = source.Password;
      // The database version comes from metaSettings, not from source.
      target.DatabaseVersion = metaSettings.DatabaseVersion;
    }

    /// <summary>
    /// The legacy target and the configuration-model source share a type name, so the source is
    /// written fully qualified.
    /// </summary>
    public static void UpdateStateInTimeSettings(StateInTimeSettings legacySettings, Ellavan.AuditCoreHelpers.ConfigurationDataModel.StateInTimeSettings settings)
    {
      legacySettings.Enabled = settings.Enabled;
      legacySettings.ImportDays = settings.ImportDays;
      legacySettings.IncrementalUpdate = settings.IncrementalUpdate;
    }
    }
}
