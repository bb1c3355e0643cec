/*
 * Assembles the ordered chain of handlers that collected group policy changes pass through, and
 * wraps it in a SafeCompositeChangeHandler. The chain holds an optional membership handler, a
 * transaction handler that buffers changes, and the audit core handler that converts them to
 * nodes. Error reporting, logon and summary dump handlers follow. The transaction and audit core
 * handlers share one buffer and the work date fixed at construction, so every conveyor one factory
 * builds uses the same date. If the audit core stage cannot be built, the failure is logged and
 * that stage is left out, while the remaining stages are still added.
 */
namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.IO;
    using Ellavan.ADA.Common.Logging;
    using Ellavan.ADA.Common.MembershipTracking;
    using Ellavan.ADA.Common.NodeHelpers;
    using Ellavan.ADA.Common.Properties;
    using Ellavan.ADA.Common.Registry;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.ADA.Common.Utils;
    using Ellavan.ADA.GroupPolicy.NodeHelpers;
    using Ellavan.ADA.Workflow;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Auditing.Workflow;
    using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

    class GpAnalyzerConveyorFactory
    {
        /// <summary>
        /// Captured once, in UTC, by the constructor; each call to GetConveyor reuses it for both
        /// the buffer and the audit core handler.
        /// </summary>
        private readonly DateTime _workDate;

        private readonly ILogger _logger;

        private readonly GroupPolicySettings _settings;

        private readonly Repository _repository;

        public GpAnalyzerConveyorFactory(GroupPolicySettings settings, ILogger logger)
        {
            _settings = settings;
            _repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            _workDate = DateTime.UtcNow;
            _logger = logger;
        }

        public IChangeHandler GetConveyor()
        {
            return this.CreateConveyor();
        }

        private SafeCompositeChangeHandler CreateConveyor()
        {
            // All directories and membership stores used below are taken from TaskInfo.Repository.
            Repository repositories = this._settings.TaskInfo.Repository;

            var conveyor = new List<IChangeHandler>();

            // The membership handler is added only when membership auditing is enabled, and it is
            // then placed ahead of the transaction stage in the list.
            if (this._settings.AuditSystemSettings.Membership)
            {
                conveyor.Add(new MembershipHandler(_settings.ScopeSettings.Name, _settings.ScopeSettings.AccountInfo, _settings.AuditSystemCommonSettings.Membership, repositories.GroupPolicyAuditArchive.Membership.CurrentMembershipDatabase, this._logger));
            }

            // One buffer instance is passed both to the transaction handler and to the audit core
            // handler below, created with the same work date and GroupPolicy session provider.
            var transactionBuffer = ConveyorFactoryHelper.CreateBuffer<GPChangeElem>(
                    repositories.AuditArchiveDirectory,
                    this._workDate,
                    eSessionProvider.GroupPolicy);

            // The comparer orders by WhenChanged descending: with a at 10:00 and b at 11:00,
            // b.CompareTo(a) is positive, so a sorts after b and the newest change comes first.
            var transactionHandler = new TransactionHandler<GPChangeElem>(
                transactionBuffer,
                new DefaultChangeStorage<GPChangeElem>(),
                null,
                (GPChangeElem a, GPChangeElem b) => { return b.WhenChanged.CompareTo(a.WhenChanged); });
            transactionHandler.ProcessingComplete += (c, e) => { };

            conveyor.Add(transactionHandler);

            // Everything that turns changes into audit nodes is built inside this try, so a
            // failure anywhere here drops only the audit core stage from the conveyor.
            try
            {
                var membershipHistoryManager = new MembershipHistoryManager(
                    _settings.ScopeSettings.Name, 
                    repositories.GroupPolicyAuditArchive.Membership, 
                    _settings.ScopeSettings.AccountInfo);

                var membershipConverter = new MembershipToNodeConverter(
                    membershipHistoryManager, 
                    this._settings.AuditSystemSettings.Membership,
                    RegistryKeysManager.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1);
                var c = new AuditCoreChangesConverter(
                    new GroupPolicyChangeToNodeConverter(ProductInfo.GroupPolicyProductId),
                    new MembershipToNodeConverterLoggingWrapper(membershipConverter, this._settings.ScopeSettings.Name, this._logger));

                // The session describes this run to the audit core: the group policy audit system,
                // the container from settings and task info, and the scope's type and name as the
                // audited item.
                var auditCoreHandler = ConveyorFactoryHelper.CreateAuditCoreHandler<GPChangeElem>(
                    this._settings.TaskInfo.GroupPolicyConfiguration,
                    c,
                    new Session
                    {
                        AuditSystem = new Guid(AuditSystem.GroupPolicy),
                        ManagedObjectName = this._settings.AuditSystemSettings.ContainerName,
                        ManagedObject = this._settings.TaskInfo.ContainerId,
                        ProductId = ProductInfo.GroupPolicyCollectorInfo.ProductId,
                        AuditItemType = this._settings.ScopeSettings.Type,
                        AuditItemValue = this._settings.ScopeSettings.Name
                    },
                    this._workDate,
                    eSessionProvider.GroupPolicy,
                    ChangeProviderType.GroupPolicyCollector,
                    transactionBuffer,
                    repositories.AuditArchiveDirectory,
                    this._logger);

                // DisposingHandler pairs the converter c with the audit core handler that uses it.
                conveyor.Add(new DisposingHandler(auditCoreHandler, c));
            }
            catch (Exception ex)
            {
                // The exception text is passed through RemoveDoubles for "\n" and then for "\r"
                // before it is formatted into the membership refresh error message.
                string message = string.Format(
                    Resources.STR_ERROR_MEMBERSHIP_REFRESH,
                    StringHelper.RemoveDoubles(
                        StringHelper.RemoveDoubles(
                            ex.Message,
                            "\n"),
                        "\r"));
                // The failure is recorded under the scope name with status RunningWithErrors, and
                // conveyor construction carries on with the stages below.
                this._logger.LogRecord(new Ellavan.Auditing.Services.EllavanLogging.ServiceRecord(message, _settings.ScopeSettings.Name, Status.RunningWithErrors, ChangeProviderType.ActiveDirectory.ToString()));

                Trace.TraceError("{0}", ex);
            }

            // One GroupPolicyConveyorCreator supplies two stages: error reporting for the scope,
            // then the logon handler for the task's group policy configuration.
            var errorReportingHandler = new GroupPolicyConveyorCreator(this._settings.AuditSystemSettings, this._logger);
            conveyor.Add(errorReportingHandler.CreateErrorReportingHandler(_settings.ScopeSettings.Name));

            conveyor.Add(errorReportingHandler.CreateLogonHandler(_settings.TaskInfo.GroupPolicyConfiguration));

            // The summary dump stage is the last one added, writing under GpSummaryDumpsDirectory
            // for this scope.
            var summaryDumpSaverHandler = new SummaryDumpSaverHandler<GPChangeElem>(repositories.GpSummaryDumpsDirectory, this._logger, this._settings.ScopeSettings.Name);
            conveyor.Add(summaryDumpSaverHandler);

            // The order of the list is the order in which the stages are handed to the composite
            // handler.
            var safeHandler = new SafeCompositeChangeHandler(conveyor, ChangeProviderType.GroupPolicyCollector, this._logger);
            return safeHandler;
        }

        /// <summary>
        /// Returns true only when the NestedGroupsMembership registry value equals 1, the same test
        /// CreateConveyor applies inline.
        /// </summary>
        private bool IsNestedMembershipEnabled()
        {
            return RegistryKeysManager.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1;
        }
    }
}
