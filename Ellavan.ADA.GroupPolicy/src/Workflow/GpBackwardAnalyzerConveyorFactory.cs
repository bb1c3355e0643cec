/*
 * Builds the chain of change handlers that receives Group Policy changes from the backward
 * analyzer. CreateConveyor adds handlers in a fixed order: an optional membership handler, a
 * transaction handler over a snapshot buffer, audit core handling for collection runs, and then
 * error reporting, logon and summary dump handlers. It wraps them all in a
 * SafeCompositeChangeHandler. The repository and the sync start time are fixed in the constructor,
 * so every conveyor from one factory uses the same archive directory and timestamp.
 */
using Ellavan.ADA.Common.Logging;
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Captions;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using CommonRes = Ellavan.ADA.Common.Properties.Resources;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

namespace Ellavan.ADA.GroupPolicy.Workflow
{

	internal class GpBackwardAnalyzerConveyorFactory
	{
		private readonly DateTime _syncStartTime;
		private readonly ILogger _logger;
		private readonly DataCollectionType _dataCollectionType;
		private readonly GroupPolicySettings _settings;
		private readonly Repository _remoteCollectorRepository;

		public GpBackwardAnalyzerConveyorFactory(GroupPolicySettings settings, DataCollectionType dataCollectionType, ILogger logger)
		{
			_settings = settings;
			_remoteCollectorRepository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
			_dataCollectionType = dataCollectionType;
			// Taken once in UTC and passed to both the buffer and the audit core handler, so both
			// share one start time.
			_syncStartTime = DateTime.UtcNow;
			_logger = logger;
		}

		public IChangeHandler GetConveyor()
		{
			return CreateConveyor();
		}

		private SafeCompositeChangeHandler CreateConveyor()
		{
			MembershipToNodeConverter membershipToNodeConverter = null;
			AuditCoreChangesConverter changeToNodeConverter = null;

			List<IChangeHandler> items = new List<IChangeHandler>();

			// The membership handler is added only when membership auditing is on in the audit
			// system settings. It uses the current membership database of the repository's Group
			// Policy archive.
			if (_settings.AuditSystemSettings.Membership)
			{
				items.Add(new MembershipHandler(
					_settings.ScopeSettings.Name,
					_settings.ScopeSettings.AccountInfo,
					_settings.AuditSystemCommonSettings.Membership,
					((AuditArchive)_remoteCollectorRepository.GroupPolicyAuditArchive).Membership.CurrentMembershipDatabase,
					_logger));
			}

			// The same buffer instance goes to the transaction handler and, for collection runs,
			// to the audit core handler.
			Ellavan.ADA.Common.IO.IBuffer<GPChangeElem> entirelyBuff = ConveyorFactoryHelper.CreateBuffer<GPChangeElem>(
				_remoteCollectorRepository.AuditArchiveDirectory, _syncStartTime, DataSourceProvider.GroupPolicySnapshotProvider);

			// The comparison calls CompareTo on d with c, which reverses the usual order. For c at
			// 10:00 and d at 11:00 it returns a positive value, so c ranks after d and newer
			// changes come first.
			TransactionHandler<GPChangeElem> dbHandlerTransaction = new TransactionHandler<GPChangeElem>(
				entirelyBuff, new DefaultChangeStorage<GPChangeElem>(), null,
				(c, d) => d.WhenChanged.CompareTo(c.WhenChanged));

			dbHandlerTransaction.ProcessingComplete += (s, e) =>
			{
			};

			items.Add(dbHandlerTransaction);

			// Audit core handling is built only for CollectionComponent and FullCollection. A
			// FullAnalysis run, which the scope item execution manager requests, gets no audit
			// core handler.
			if ((_dataCollectionType == DataCollectionType.CollectionComponent) || (_dataCollectionType == DataCollectionType.FullCollection))
			{
				try
				{
					membershipToNodeConverter = new MembershipToNodeConverter(
					new MembershipHistoryManager(_settings.ScopeSettings.Name, ((AuditArchive)_remoteCollectorRepository.GroupPolicyAuditArchive).Membership, _settings.ScopeSettings.AccountInfo),
					_settings.AuditSystemSettings.Membership,
						Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1);

					changeToNodeConverter =
						new AuditCoreChangesConverter(
							new NodeHelpers.GroupPolicyChangeToNodeConverter(ProductInfo.GroupPolicyProductId),
							new MembershipToNodeConverterLoggingWrapper(membershipToNodeConverter, _settings.ScopeSettings.Name, _logger));

					IChangeHandler auditCoreChangeHandler =
						ConveyorFactoryHelper.CreateAuditCoreHandler<GPChangeElem>(
							_settings.TaskInfo.GroupPolicyConfiguration,
							changeToNodeConverter,
						new Session()
						{
							AuditSystem = ADQueryServiceProductInfo.ProductId,
							ManagedObjectName = _settings.AuditSystemSettings.ContainerName,
							ManagedObject = _settings.TaskInfo.ContainerId,
							ProductId = ProductInfo.GroupPolicyCollectorInfo.ProductId,
							AuditItemType = _settings.ScopeSettings.Type,
							AuditItemValue = _settings.ScopeSettings.Name,
						},
						_syncStartTime,
						DataSourceProvider.GroupPolicySnapshotProvider,
						ChangeProviderType.BackwardADAnalyzer,
						entirelyBuff,
						_remoteCollectorRepository.AuditArchiveDirectory,
						_logger);

					items.Add(new DisposingHandler(auditCoreChangeHandler, changeToNodeConverter));

				}
				catch (Exception ex)
				{
					// Any failure in this block is logged as a failed service record for the scope
					// and traced, and the conveyor is still built without the audit core handler.
					// The message passes the exception text through RemoveDoubles twice: first
					// with the membership refresh caption, then with a single quote.
					string message = String.Format(CommonRes.STR_ERROR_MEMBERSHIP_REFRESH, StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(ex.Message, CommonRes.STR_MEMBERSHIP_REFRESH), @"'"));
					_logger.LogRecord(new Auditing.Services.EllavanLogging.ServiceRecord(message, _settings.ScopeSettings.Name, Status.Failure, ChangeProviderType.Unknown.ToString()));
					System.Diagnostics.Trace.TraceError("Membership refreshing error.\n{0}", ex);
				}
			}

			GroupPolicyConveyorCreator creator = new GroupPolicyConveyorCreator(_settings.AuditSystemSettings, _logger);
			items.Add(creator.CreateErrorReportingHandler(_settings.ScopeSettings.Name));
			items.Add(creator.CreateLogonHandler(_settings.TaskInfo.GroupPolicyConfiguration));
			IChangeHandler summaryDumpSaverHandler = new SummaryDumpSaverHandler<GPChangeElem>(_remoteCollectorRepository.GpSummaryDumpsDirectory, _logger, _settings.ScopeSettings.Name);
			items.Add(summaryDumpSaverHandler);

			SafeCompositeChangeHandler conveyor = new SafeCompositeChangeHandler(items, ChangeProviderType.BackwardADAnalyzer, _logger, _settings.ScopeSettings.Name);
			return conveyor;
		}

		private bool UseGroupNestingTracking()
		{
			return Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.NestedGroupsMembership == 1;
		}
	}
}
