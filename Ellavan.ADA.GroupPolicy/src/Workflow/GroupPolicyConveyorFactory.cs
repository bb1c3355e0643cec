/*
 * Builds the Group Policy change conveyor: handlers chosen from the scope, audit-system, reporting
 * and conveyor settings are collected into a list and wrapped in one SafeCompositeChangeHandler.
 * They are added in a fixed order: an optional membership database handler, a transaction handler
 * over a GPChangeElem buffer, the audit core writer that gets that same buffer, an optional
 * incremental database handler, and then the error reporting, logon and summary dump handlers. If
 * building the audit core writer fails, a warning is logged and the conveyor is returned without
 * it.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Dtos;
using Ellavan.ADA.Common.EventReader;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Reporting;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Services;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.SnapshotDataLayer;
using Ellavan.ADA.Common.SnapshotDataLayer.DBAbstraction;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.GroupPolicy.NodeHelpers;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using System;
using System.Collections.Generic;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GroupPolicyConveyorFactory
    {
        private readonly GroupPolicySettings _settings;
        private readonly ILogger _logger;
        private readonly IConveyorSettingsCreator _fabric;
        private readonly SettingsManager<GroupPolicyDataCollectionSettings> _dataCollectionSettingsManager;

        public GroupPolicyConveyorFactory(
            GroupPolicySettings settings,
            IConveyorSettingsCreator fabric,
            SettingsManager<GroupPolicyDataCollectionSettings> dataCollectionSettingsManager,
            ILogger logger)
        {
            _fabric = fabric;
            _dataCollectionSettingsManager = dataCollectionSettingsManager;
            _logger = logger;
            _settings = settings;
        }

        public IChangeHandler GetConveyor()
        {
            return CreateGPConveyor();
        }

        private IChangeHandler CreateGPConveyor()
        {
            // The Group Policy part supplies the snapshot name and time used below. The common
            // part only decides whether the incremental handler is added.
            var gpConveyorSettings = _fabric.GetProductConveyorSettings().GroupPolicySettings;
            var conveyorSettings = _fabric.GetProductConveyorSettings().CommonSettings;

            var repository = _settings.TaskInfo.Repository;
            var changes = new List<IChangeHandler>();

            // When membership tracking is off, no membership database handler is added, but the
            // membership converter below is still built and is given the flag.
            if (_settings.AuditSystemSettings.Membership)
            {
                IChangeHandler databaseHandler =
                    new MembershipHandler(_settings.ScopeSettings.Name, _settings.ScopeSettings.AccountInfo,
                        _settings.AuditSystemCommonSettings.Membership,
                        repository.GroupPolicyAuditArchive.Membership.CurrentMembershipDatabase,
                        _logger);
                changes.Add(databaseHandler);
            }

            // Any one of three conditions clears the registry flag: reporting is disabled,
            // state-in-time is disabled, or no snapshot name is configured. Otherwise the flag
            // keeps its current value.
            if (!_settings.ReportingSettings.Enabled || !_settings.StateInTimeSettings.Enabled || String.IsNullOrEmpty(gpConveyorSettings.Snapshot.Name))
            {
                Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.DatabaseSettings.SessionImportGPWasAlwaysSwitchedOn = 0;
            }

            // Buffer and StorageProvider with configured parameters
            var dataCollectorBuffer = ConveyorFactoryHelper.CreateBuffer<GPChangeElem>(_settings.TaskInfo.Repository.AuditArchiveDirectory,
                                                                                               gpConveyorSettings.Snapshot.TimeOfSnapshot,
                                                                                               eSessionProvider.GroupPolicy);
            // The buffer created above is keyed to the snapshot time and is shared. The
            // transaction handler gets it together with this storage, and the audit core writer
            // built later receives the same buffer instance.
            var dataCollectorStorage = new DefaultChangeStorage<GPChangeElem>();

            // TransactionHendler calls when data collector finished job
            var dataCollectorHandler = new TransactionHandler<GPChangeElem>(
                dataCollectorBuffer,
                dataCollectorStorage,
                null,
                (c, e) => e.WhenChanged.CompareTo(c.WhenChanged));
            
            // The comparison delegate passed above reverses the natural order of WhenChanged: for
            // c at 10:05 and e at 10:00 it returns a negative value, so c ranks first. When
            // processing completes, this handler copies the conveyor snapshot time into the loaded
            // data-collection settings and only sets that property.
            dataCollectorHandler.ProcessingComplete += (incomingSender, args) =>
            {
                ActiveDirectorySnapshotSettings snapshotSettings = _dataCollectionSettingsManager.Settings.SnapshotSettings;
                snapshotSettings.TimeOfSnapshot = gpConveyorSettings.Snapshot.TimeOfSnapshot;
            };

            changes.Add(dataCollectorHandler);

            try
            {
                // The converter gets the membership flag and whether the NestedGroupsMembership
                // registry value equals 1; any other value counts as off. GP changes and
                // membership changes both become nodes through one AuditCoreChangesConverter, and
                // the membership side is wrapped for logging under the scope name.
                var membershipManager =
                    new MembershipHistoryManager(_settings.ScopeSettings.Name, repository.GroupPolicyAuditArchive.Membership, _settings.ScopeSettings.AccountInfo);
                var membershipToNodeConverter = new MembershipToNodeConverter(
                        membershipManager,
                        _settings.AuditSystemSettings.Membership,
                        Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1);
                var nodeCreator = new AuditCoreChangesConverter(
                    new GroupPolicyChangeToNodeConverter(ProductInfo.GroupPolicyProductId), new MembershipToNodeConverterLoggingWrapper(
                        membershipToNodeConverter, _settings.ScopeSettings.Name, _logger));

                // The session tags the written data with a fixed audit-system GUID, the container
                // name and id, the collector product id, and the scope type and name.
                var coreWriter = ConveyorFactoryHelper.CreateAuditCoreHandler(
                    _settings.TaskInfo.GroupPolicyConfiguration,
                    nodeCreator,
                    new Session
                    {
                        AuditSystem = new Guid("{A8C630B4-D909-4aba-8A4C-53C156154513}"),
                        ManagedObjectName = _settings.AuditSystemSettings.ContainerName,
                        ManagedObject = _settings.TaskInfo.ContainerId,
                        ProductId = ProductInfo.GroupPolicyCollectorInfo.ProductId,
                        AuditItemType = _settings.ScopeSettings.Type,
                        AuditItemValue = _settings.ScopeSettings.Name,
                    },
                    gpConveyorSettings.Snapshot.TimeOfSnapshot,
                    eSessionProvider.GroupPolicy,
                    ChangeProviderType.GroupPolicy,
                    dataCollectorBuffer,
                    repository.AuditArchiveDirectory,
                    _logger);
                changes.Add(new DisposingHandler(coreWriter, nodeCreator));
            }
            catch (Exception ex)
            {
                // Any exception from building the membership manager, the converters or the writer
                // ends up here. RemoveDoubles is applied to its message for the standard separator
                // and for spaces, the result is logged as a Warning under the audit core provider
                // type, and the build continues without the writer.
                var message = String.Format(Resources.STR_ERROR_MEMBERSHIP_REFRESH, ex.Message.RemoveDoubles(StringHelper.StandardSeparator).RemoveDoubles(" "));
                _logger.LogRecord(new ServiceRecord(message, _settings.ScopeSettings.Name, Status.Warning, ChangeProviderType.AuditCore.ToString()));
                System.Diagnostics.Trace.TraceError("Unable to execute audit core handler: {0}", ex);
            }

            if (conveyorSettings.IncrementalUpdate)
            {
                // This handler is added only when the common conveyor settings request incremental
                // updates, and it is keyed by the Group Policy snapshot name.
                var spDatabaseIncrementalHandler = new GpDatabaseIncrementalHandler(_settings, gpConveyorSettings.Snapshot.Name);
                changes.Add(spDatabaseIncrementalHandler);
            }

            var creator = new GroupPolicyConveyorCreator(_settings.AuditSystemSettings, _logger);

            // These handlers are added on every build, whatever the settings above.
            changes.Add(creator.CreateErrorReportingHandler(_settings.ScopeSettings.Name));
            changes.Add(creator.CreateLogonHandler(_settings.TaskInfo.GroupPolicyConfiguration));

            var saverHandler = new SummaryDumpSaverHandler<GPChangeElem>(
                repository.GpSummaryDumpsDirectory,
                _logger,
                _settings.ScopeSettings.Name);
            changes.Add(saverHandler);

            return new SafeCompositeChangeHandler(changes, ChangeProviderType.GroupPolicy, _logger);
        }
    }
}
