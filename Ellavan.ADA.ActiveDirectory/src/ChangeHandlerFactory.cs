/*
 * Builds the single change handler that receives collected AD changes for one scope. The
 * constructor captures the scope settings, opens a repository and fixes a UTC start time.
 * CreateChangeHandler then assembles a list of handlers: optional nested-group membership,
 * membership, a real-time transaction handler, an audit core handler (Static and LongTerm
 * collection only), logon and summary-dump handlers. The list is wrapped in a
 * SafeCompositeChangeHandler. The buffer, repository and start time are shared by several of these
 * handlers, so they agree on session location and time.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

/// <summary>
/// Represents writing of collected information about AD changes.
/// </summary>
internal sealed class ChangeHandlerFactory
{
    private readonly DateTime startTime;
    private readonly ILogger logger;
    private readonly DataCollectionType collectionType;
    private readonly ActiveDirectorySettings settings;
    private readonly Repository repository;

    /// <summary>
    /// Initializes new instance.
    /// </summary>
    /// <param name="settings">Provides AD scope related info.</param>
    /// <param name="collectionType">Collection type: Static or LongTerm.</param>
    /// <param name="logger">Logger reference.</param>
    public ChangeHandlerFactory(ActiveDirectorySettings settings, DataCollectionType collectionType, ILogger logger)
    {
        this.settings = settings;
        this.repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
        this.collectionType = collectionType;
        // Taken once per factory, so every handler built from this instance, on every call, uses
        // the same session start time.
        this.startTime = DateTime.UtcNow;
        this.logger = logger;
    }

    /// <summary>
    /// Creates complex change handler.
    /// </summary>
    /// <returns>Change handler.</returns>
    public IChangeHandler CreateChangeHandler()
    {
        // Each call builds fresh handlers and a fresh buffer, but reuses the repository and start
        // time created in the constructor.
        return this.CreateComplexHandler();
    }

    private SafeCompositeChangeHandler CreateComplexHandler()
    {
        var result = new List<IChangeHandler>();

        // Nested group tracking is added only when the registry flag equals exactly 1; any other
        // value skips this handler.
        if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1)
        {
            result.Add(new GroupMembershipHandler(this.settings.ScopeSettings.Name, this.repository.ActiveDirectoryAuditArchive.Membership.CurrentMembershipDatabase, this.settings.ScopeSettings.AccountInfo, logger));
        }

        result.Add(new MembershipHandler(this.settings.ScopeSettings.Name, this.settings.ScopeSettings.AccountInfo, this.settings.AuditSystemCommonSettings.Membership, this.repository.ActiveDirectoryAuditArchive.Membership.CurrentMembershipDatabase, logger));

        // This one buffer is handed both to the real-time transaction handler and to the audit
        // core handler below, so both work against the same session buffer.
        var adBuffer = ConveyorFactoryHelper.CreateBuffer<ADChangeElem>(this.repository.AuditArchiveDirectory, this.startTime, eSessionProvider.ActiveDirectory);

        result.Add(new RealTimeTransactionHandler(adBuffer));

        // Audit core conversion is attempted only for Static and LongTerm collection; other
        // collection types get no audit core handler.
        if (collectionType == DataCollectionType.Static || collectionType == DataCollectionType.LongTerm)
        {
            try
            {
                // The nested-groups flag is read from the registry again here rather than reused
                // from the check above.
                var membershipToNodeConverter = new MembershipToNodeConverter(this.CreateMembershipManager(), this.settings.AuditSystemCommonSettings.Membership, this.IsNestedGroupsMembershipEnabled());
                // The membership converter is wrapped in a logging wrapper that is given the scope
                // name and logger.
                var activeDirectoryAuditCoreNodeConverter = new AuditCoreChangesConverter(new ActiveDirectoryChangeToNodeConverter(ProductInfo.ProductId), new MembershipToNodeConverterLoggingWrapper(membershipToNodeConverter, settings.ScopeSettings.Name, logger));

                var adAcwxHandler = ConveyorFactoryHelper.CreateAuditCoreHandler(this.settings.TaskInfo.ActiveDirectoryConfiguration, activeDirectoryAuditCoreNodeConverter, new Ellavan.Auditing.Workflow.Session
                {
                    AuditSystem = new Guid("{ae317b6a-8341-4500-b5cf-724e0ec489ac}"),
                    ManagedObjectName = this.settings.AuditSystemSettings.ContainerName,
                    ManagedObject = this.settings.AuditSystemSettings.ContainerId,
                    ProductId = ProductInfo.ActiveDirectoryCollectorInfo.ProductId,
                    AuditItemType = this.settings.ScopeSettings.Type,
                    AuditItemValue = this.settings.ScopeSettings.Name
                }, startTime, eSessionProvider.ActiveDirectory, ChangeProviderType.ActiveDirectory, adBuffer, this.repository.AuditArchiveDirectory, logger);

                // The converter is registered for disposal together with the audit core handler,
                // because it is not owned by any other handler in the list.
                result.Add(new DisposingHandler(adAcwxHandler, new List<IDisposable> { activeDirectoryAuditCoreNodeConverter }));
            }
            catch (Exception e)
            {
                // If building the converters or the audit core handler throws, that handler is
                // left out and the remaining handlers are still added; the error is logged to the
                // service log and to trace. The exception message is run through RemoveDoubles
                // twice, once for each of two resource strings.
                var message = string.Format(Resources.STR_ERROR_MEMBERSHIP_REFRESH, StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(e.Message, ResourceStrings.GetString(536771061)), ResourceStrings.GetString(536770946)));
                logger.LogRecord(new ServiceRecord(message, this.settings.ScopeSettings.Name, Ellavan.Auditing.Services.EllavanLogging.Status.Failure, ChangeProviderType.Membership.ToString()));
                System.Diagnostics.Trace.TraceError("InitializeMembershipToNodeConverter. Exception - {0}.", e.ToString());
            }
        }

        var logonEventWriter = new LogonHandlerFactory(this.settings.AuditSystemSettings, logger);
        result.Add(logonEventWriter.CreateLogonHandler(this.settings.TaskInfo.ActiveDirectoryConfiguration));

        // Summary dumps are written to the repository's backward dumps directory for this scope.
        var summaryEntryDumpSaver = new SummaryDumpSaverHandler<ADChangeElem>(repository.AdSummaryBackwardDumpsDirectory, logger, this.settings.ScopeSettings.Name, new AdSummaryMapedDumpWriterFactory());
        result.Add(summaryEntryDumpSaver);

        // Handlers are added in this list order: optional group membership, membership,
        // transaction, optional audit core, logon, summary dump saver.
        return new SafeCompositeChangeHandler(result, ChangeProviderType.ActiveDirectory, logger);
    }

    private bool IsNestedGroupsMembershipEnabled()
    {
        return Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1;
    }

    private IMembershipManager CreateMembershipManager()
    {
        return new MembershipHistoryManager(this.settings.ScopeSettings.Name, this.repository.ActiveDirectoryAuditArchive.Membership, this.settings.ScopeSettings.AccountInfo);
    }
}
