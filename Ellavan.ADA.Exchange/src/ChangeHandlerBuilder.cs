/*
 * Builds the composite change handler that processes collected Active Directory change elements
 * for an Exchange audit scope. CreateChangeHandler picks one of two builders by license. Both
 * builders assemble the same ordered list: an optional membership handler, a transaction handler,
 * an audit-core handler, error-reporting and logon handlers, and a summary dump saver. Both wrap
 * the list in a SafeCompositeChangeHandler. Within one build, the transaction handler and the
 * audit-core handler share a single change buffer. The builders differ only in what the
 * transaction handler's completion callback does with the snapshot time.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Services;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Exchange.Activity;
using Ellavan.ADA.Exchange.Data.ADCollection;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCore.Settings;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;

/// <summary>
/// Holds settings, logger and license, and produces a new handler chain on each CreateChangeHandler
/// call; no handler state is kept between calls.
/// </summary>
internal sealed class ChangeHandlerBuilder
{
    readonly ExchangeSettings settings;
    readonly ILogger logger;
    readonly LicenseManager license;
    readonly ExchangeServersConveyorSettings exchangeServersConveyorSettings;
    /// <summary>
    /// Persisted data-collection settings; the snapshot time is written back here when transaction
    /// processing completes.
    /// </summary>
    readonly SettingsManager<ExchangeDataCollectionSettings> exchangeDataCollectionSettings;

    /// <summary>
    /// Only stores the references; nothing is validated or read until a handler is created.
    /// </summary>
    public ChangeHandlerBuilder(ExchangeSettings setttings,
        ExchangeServersConveyorSettings exchangeServersConveyorSettings,
        SettingsManager<ExchangeDataCollectionSettings> exchangeDataCollectionSettings,
        ILogger logger,
        LicenseManager license)
    {
        this.exchangeServersConveyorSettings = exchangeServersConveyorSettings;
        this.exchangeDataCollectionSettings = exchangeDataCollectionSettings;
        this.license = license;
        this.logger = logger;
        settings = setttings;
    }

    public IChangeHandler CreateChangeHandler()
    {
        // Freeware licenses get the snapshot handler, whose completion callback saves the
        // settings; all others get the incremental handler, whose callback does not call Save.
        if (license.Freeware)
        {
            return CreateSnapshotHandler();
        }
        return CreateIncrementalChangeHandler();
    }

    IChangeHandler CreateSnapshotHandler()
    {
        var errorReportingHandler = new HandlerFactory(settings.AuditSystemSettings, logger);
        var handlers = new List<IChangeHandler>();

        // The membership handler is added only when membership auditing is enabled, so the list
        // may start with the transaction handler instead.
        if (settings.AuditSystemSettings.Membership)
        {
            // The archive cast sits outside any try block, so an archive that is not an
            // AuditArchive makes the whole build throw here.
            handlers.Add(new MembershipHandler(
                settings.ScopeSettings.Name,
                settings.ScopeSettings.AccountInfo,
                settings.AuditSystemCommonSettings.Membership,
                ((AuditArchive)settings.TaskInfo.Repository.ExchangeAuditArchive).Membership.CurrentMembershipDatabase,
                logger));
        }

        // The buffer is keyed by the snapshot time read at build time; the same instance is passed
        // below to the audit-core handler, so both handlers work on one buffer.
        var changeBuffer = ConveyorFactoryHelper.CreateBuffer<ADChangeElem>(
            settings.TaskInfo.Repository.AuditArchiveDirectory,
            exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot,
            eSessionProvider.MicrosoftExchange);

        // The comparer reverses the natural order of 'when': for x.when at 10:00 and y.when at
        // 11:00 it returns a positive value, so x ranks after y and later changes come first.
        var lastChangeHandler = new TransactionHandler<ADChangeElem>(changeBuffer, new DefaultChangeStorage<ADChangeElem>(), null, (x, y) => y.when.CompareTo(x.when));
        // The snapshot time is read when the event fires, not when it is subscribed, so any change
        // to the conveyor settings after the build is saved.
        lastChangeHandler.ProcessingComplete += (s, e) =>
        {
            try
            {
                exchangeDataCollectionSettings.Settings.SnapshotSettings.TimeOfSnapshot = exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot;
                exchangeDataCollectionSettings.Save();
            }
            catch (Exception ex)
            {
                // A failed save is only traced, so processing completes but the next run may see
                // the older snapshot time.
                Trace.TraceError("Failed to save snapshot settings. Details: {0}", ex);
            }
        };
        handlers.Add(lastChangeHandler);


        // If any step in this block throws, the audit-core handler is left out of the chain, while
        // the handlers before and after it are still added.
        try
        {
            MembershipHistoryManager localMembershipManager = new MembershipHistoryManager(
                    settings.ScopeSettings.Name,
                    ((AuditArchive)settings.TaskInfo.Repository.ExchangeAuditArchive).Membership,
                    settings.ScopeSettings.AccountInfo);

            // The nested-groups flag is true only when the registry value equals exactly 1; any
            // other value disables it.
            var membershipConverter = new MembershipToNodeConverter(
                    localMembershipManager,
                    settings.AuditSystemSettings.Membership,
                    Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1);

            // Combines the plain AD change converter with the logging-wrapped membership
            // converter, so membership conversion failures are logged under the scope name.
            var adChangeConverter = new AuditCoreChangesConverter(
                new ActiveDirectoryChangeToNodeConverter(ProductInfo.ExchangeProductId),
                new MembershipToNodeConverterLoggingWrapper(membershipConverter, settings.ScopeSettings.Name, logger));

            // The converter is handed to DisposingHandler alongside the audit-core handler it
            // feeds, tying the two together in the chain.
            handlers.Add(
                new DisposingHandler(
                    ConveyorFactoryHelper.CreateAuditCoreHandler<ADChangeElem>(
                        settings.TaskInfo.ExchangeConfiguration,
                        adChangeConverter,
                        new Session
                        {
                            AuditSystem = new Guid(ProductTemplates.ActiveDirectory),
                            ManagedObjectName = settings.AuditSystemSettings.ContainerName,
                            ManagedObject = settings.TaskInfo.ContainerId,
                            ProductId = ProductInfo.ExchangeCollectorInfo.ProductId,
                            AuditItemType = settings.ScopeSettings.Type,
                            AuditItemValue = settings.ScopeSettings.Name
                        },
                        exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot,
                        eSessionProvider.MicrosoftExchange,
                        ChangeProviderType.Exchange,
                        changeBuffer,
                        settings.TaskInfo.Repository.AuditArchiveDirectory,
                        logger)
                    , adChangeConverter
                 ));
        }

        catch (Exception e)
        {
            // Nested RemoveDoubles calls run on the exception text, first with the prompt resource
            // and then with the reason resource, before it is put into the membership-refresh
            // error message.
            string message = string.Format(Resources.STR_ERROR_MEMBERSHIP_REFRESH,
                   StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(e.Message, Resources.STR_PARSE_ERROR_PROMT), Resources.STR_PARSE_ERROR_REASON));

            // The service record names ActiveDirectory as its provider type, although the
            // composite below is created with the Exchange type.
            logger.LogRecord(
                    new ServiceRecord(
                        message, 
                        settings.ScopeSettings.Name,
                        Ellavan.Auditing.Services.EllavanLogging.Status.Error,
                        ChangeProviderType.ActiveDirectory.ToString()
                        ));

            Trace.TraceError("Failed to update membership. Details: {0}", e);
        }

        // One HandlerFactory supplies both the error-reporting handler and the logon handler, and
        // both are placed after the audit-core handler.
        handlers.Add(errorReportingHandler.CreateErrorReportingHandler(settings.ScopeSettings.Name));
        handlers.Add(errorReportingHandler.CreateLogonHandler(settings.TaskInfo.ExchangeConfiguration));

        // Added last, after the error and logon handlers, with summary dumps written under the
        // Exchange summary directory for this scope.
        var dumpHander = new SummaryDumpSaverHandler<ADChangeElem>(
            settings.TaskInfo.Repository.ExchSummaryDumpsDirectory, 
            logger, settings.ScopeSettings.Name);

        handlers.Add(dumpHander);

        // The composite receives the handlers in the order they were added above.
        return new SafeCompositeChangeHandler(handlers, ChangeProviderType.Exchange, logger);
    }
    /// <summary>
    /// Builds the same chain as the snapshot path; the only difference is the completion callback
    /// below.
    /// </summary>
    IChangeHandler CreateIncrementalChangeHandler()
    {
        var errorReportingHandler = new HandlerFactory(settings.AuditSystemSettings, logger);
        var handlers = new List<IChangeHandler>();

        if (settings.AuditSystemSettings.Membership)
        {
            handlers.Add(new MembershipHandler(
                settings.ScopeSettings.Name,
                settings.ScopeSettings.AccountInfo,
                settings.AuditSystemCommonSettings.Membership,
                ((AuditArchive)settings.TaskInfo.Repository.ExchangeAuditArchive).Membership.CurrentMembershipDatabase,
                logger));
        }

        var changeBuffer = ConveyorFactoryHelper.CreateBuffer<ADChangeElem>(
            settings.TaskInfo.Repository.AuditArchiveDirectory,
            exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot,
            eSessionProvider.MicrosoftExchange);

        var lastChangeHandler = new TransactionHandler<ADChangeElem>(changeBuffer, new DefaultChangeStorage<ADChangeElem>(), null, (x, y) => y.when.CompareTo(x.when));
        // This callback only sets the value in memory; with no Save and no try block, the snapshot
        // time persists only if something else saves these settings.
        lastChangeHandler.ProcessingComplete += (s, e) =>
        {
            exchangeDataCollectionSettings.Settings.SnapshotSettings.TimeOfSnapshot = exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot;
        };
        handlers.Add(lastChangeHandler);


        // As in the snapshot path, a failure here drops only the audit-core handler and logs the
        // error.
        try
        {
            MembershipHistoryManager localMembershipManager = new MembershipHistoryManager(
                    settings.ScopeSettings.Name,
                    ((AuditArchive)settings.TaskInfo.Repository.ExchangeAuditArchive).Membership,
                    settings.ScopeSettings.AccountInfo);

            var membershipConverter = new MembershipToNodeConverter(
                    localMembershipManager,
                    settings.AuditSystemSettings.Membership,
                    Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1);

            var adChangeConverter = new AuditCoreChangesConverter(
                new ActiveDirectoryChangeToNodeConverter(ProductInfo.ExchangeProductId),
                new MembershipToNodeConverterLoggingWrapper(membershipConverter, settings.ScopeSettings.Name, logger));

            handlers.Add(
                new DisposingHandler(
                    ConveyorFactoryHelper.CreateAuditCoreHandler<ADChangeElem>(
                        settings.TaskInfo.ExchangeConfiguration,
                        adChangeConverter,
                            new Session
                            {
                                AuditSystem = new Guid(ProductTemplates.ActiveDirectory),
                                ManagedObjectName = settings.AuditSystemSettings.ContainerName,
                                ManagedObject = settings.TaskInfo.ContainerId,
                                ProductId = ProductInfo.ExchangeCollectorInfo.ProductId,
                                AuditItemType = settings.ScopeSettings.Type,
                                AuditItemValue = settings.ScopeSettings.Name
                            },
                            exchangeServersConveyorSettings.Snapshot.TimeOfSnapshot,
                        eSessionProvider.MicrosoftExchange,
                        ChangeProviderType.Exchange,
                        changeBuffer,
                        settings.TaskInfo.Repository.AuditArchiveDirectory,
                        logger)
                    , adChangeConverter
                ));
        }
        catch (Exception e)
        {
            // The exception text goes through the same double-removal as the snapshot path before
            // it is formatted into the refresh error.
            string message = string.Format(Resources.STR_ERROR_MEMBERSHIP_REFRESH,
                   StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(e.Message, Resources.STR_PARSE_ERROR_PROMT), Resources.STR_PARSE_ERROR_REASON));

            logger.LogRecord(
                    new ServiceRecord(
                        message,
                        settings.ScopeSettings.Name,
                        Ellavan.Auditing.Services.EllavanLogging.Status.Error,
                        ChangeProviderType.ActiveDirectory.ToString()
                        ));

            Trace.TraceError("Failed to update membership. Details: {0}", e);
        }

        handlers.Add(errorReportingHandler.CreateErrorReportingHandler(settings.ScopeSettings.Name));
        handlers.Add(errorReportingHandler.CreateLogonHandler(settings.TaskInfo.ExchangeConfiguration));

        // The summary dump saver is again the last handler in the list.
        var summaryHandler = new SummaryDumpSaverHandler<ADChangeElem>(settings.TaskInfo.Repository.ExchSummaryDumpsDirectory,logger,settings.ScopeSettings.Name);
        handlers.Add(summaryHandler);

        // Both builders return the same composite type, so callers cannot tell the two license
        // paths apart.
        return new SafeCompositeChangeHandler(handlers, ChangeProviderType.Exchange, logger);
    }
}
