/*
 * Gathers Group Policy changes for one scope from collected AD changes plus, optionally, real-time
 * AD changes not yet synchronized. The constructor wires settings managers, a snapshot information
 * manager, a report reader and an unsynced-changes pocket accessor into a container reader and a
 * template reader. GetPolicyChanges merges both change sources into one list and passes it through
 * both readers, using the snapshot time as a cut-off. It then commits the unsynced pocket and
 * persists a new snapshot time when the template reader reports one. The unsynced accessor is
 * disposed at the end of each GetPolicyChanges call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal class GpChangeProvider
	{
		/// <summary>
		/// DateTime.MinValue here means no snapshot time is known yet; getPolicyHistoryDate treats
		/// it that way.
		/// </summary>
		private DateTime _timeOfSnapshot;
		private readonly DataCollectionType mDataCollectionType;
		private readonly ICancellationTokenSource mToken;
		private readonly GpContainerChangeReader mContainerReader;
		private readonly GpTemplateChangeReader mTemplateReader;
		private readonly SettingsManager<GroupPolicyDataCollectionSettings> mPolicyHistorySettingsManager;
		private GpPolicyHistoryCacheSettingsManager _policyHistoryCacheSettingManager;
		private ISynchronousPocketFactory<ADChangeElem> _unsyncedAdPocketFactory;
		private IUnsyncedAdChangesPocketAccessor _unsyncedAdChanges;

		public GpChangeProvider(GroupPolicySettings settings, ILogger logger, DataCollectionType dataCollectionType, ICancellationTokenSource token)
		{
			mDataCollectionType = dataCollectionType;
			mToken = token;
			TimeOfSnapshot = DateTime.MinValue;
			var settingsHelper = new GroupPolicyDataCollectionSettingsHelper();
			mPolicyHistorySettingsManager = settingsHelper.CreateSettingsManager(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
			_policyHistoryCacheSettingManager =
				new GpPolicyHistoryCacheSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath, settings.ScopeSettings.Name);
			var repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings.Name, settings.ScopeSettings.Id);
			var snapshotInfoManager = new SnapshotInformationManager(repository.BaseDirectory, ADSnaps_Shared_functions.GPSnapshot_GetSnapshotDirExt(), SnapshotType.Full, false);
			IGpReportReader reportReader = new GPChangeBuilder(settings.ScopeSettings.Name);
			_unsyncedAdPocketFactory = new UnsyncAdChangesPocketFactory(repository);
			var realtimeSettingsManager = new GpRealTimeCollectionSettingsManager().CreateSettingsManager(
				settings.CommonSettings.AuditArchive, settings.ScopeSettings);
			// The real-time settings must be loaded first, because their PocketSettings are read
			// on the next line to build the accessor.
			realtimeSettingsManager.Load();
			// This accessor instance is handed to the template reader and is also read and
			// committed here, so both work on the same pocket.
			_unsyncedAdChanges = new UnsyncedAdChangesPocketAccessor(_unsyncedAdPocketFactory, realtimeSettingsManager.Settings.PocketSettings);
			mContainerReader = new GpContainerChangeReader(settings, snapshotInfoManager, reportReader);
			mTemplateReader = new GpTemplateChangeReader(
				settings,
				new Snapshot.GPSnapshotCollector(settings.TaskInfo, DataCollectionType),
				new GpoVersionReader(settings, logger),
				_policyHistoryCacheSettingManager,
				logger,
				token,
				snapshotInfoManager,
				reportReader,
				_unsyncedAdChanges,
				repository);
		}

		public DateTime TimeOfSnapshot
		{
			get
			{
				return _timeOfSnapshot;
			}

			set
			{
				_timeOfSnapshot = value;
			}
		}

		private DataCollectionType DataCollectionType
		{
			get
			{
				return mDataCollectionType;
			}
		}

		private ICancellationTokenSource Token
		{
			get
			{
				return mToken;
			}
		}
		private GpContainerChangeReader ContainerReader
		{
			get
			{
				return mContainerReader;
			}
		}
		private GpTemplateChangeReader TemplateReader
		{
			get
			{
				return mTemplateReader;
			}
		}

		private SettingsManager<GroupPolicyDataCollectionSettings> PolicyHistorySettingsManager
		{
			get
			{
				return mPolicyHistorySettingsManager;
			}
		}

		private GpPolicyHistoryCacheSettingsManager PolicyHistoryCacheSettingsManager
		{
			get
			{
				return _policyHistoryCacheSettingManager;
			}
		}

		private void SetPolicyHistoryCacheSettingsManager(GpPolicyHistoryCacheSettingsManager value)
		{
			_policyHistoryCacheSettingManager = value;
		}

		private ISynchronousPocketFactory<ADChangeElem> UnsyncedAdPocketFactory
		{
			get
			{
				return _unsyncedAdPocketFactory;
			}
		}

		private void SetUnsyncedAdPocketFactory(ISynchronousPocketFactory<ADChangeElem> value)
		{
			_unsyncedAdPocketFactory = value;
		}

		private IUnsyncedAdChangesPocketAccessor UnsyncedAdChanges
		{
			get
			{
				return _unsyncedAdChanges;
			}
		}

		private void SetUnsyncedAdChanges(IUnsyncedAdChangesPocketAccessor value)
		{
			_unsyncedAdChanges = value;
		}

		public GPChanges GetPolicyChanges(IList<IChange> changes, bool collectRealTimeChanges)
		{
			// The accessor is disposed when the call ends, whether getPolicyChanges returns or
			// throws.
			using (UnsyncedAdChanges)
			{
				return getPolicyChanges(changes, collectRealTimeChanges);
			}
		}

		private GPChanges getPolicyChanges(IList<IChange> changes, bool collectRealTimeChanges)
		{
			// A null list is treated the same as an empty one.
			changes = changes ?? new List<IChange>();
			var unsyncedChanges = new List<ADChangeElem>();
			if (collectRealTimeChanges)
			{
				// The pocket is read only when real-time collection is requested; otherwise only
				// the passed-in changes are considered.
				unsyncedChanges.AddRange(getUnsyncedChanges());
			}
			if (!hasChanges(changes, unsyncedChanges))
			{
				// With nothing from either source, an empty result is returned before the readers
				// run, so neither Commit nor the snapshot save happens.
				return new GPChanges();
			}

			Trace.TraceInformation("Güncel denetim ve gerçek zamanlı alınan(son senkronizasyondan sonra onede toplanan) değişikliklerin bildirilmesine başlıyor - toplanan {0} adet nativedenetim ve {1} adet çözümlenmemiş gerçek zamanlı değişiklik+version", changes.Count, unsyncedChanges.Count());
			// The `as` cast yields null for any entry that is not an ADChangeElem; such nulls stay
			// in the list handed to both readers.
			var readAdChanges = changes.Select(c => c as ADChangeElem).ToList();
			readAdChanges.AddRange(unsyncedChanges);
			// The cut-off is fixed before either reader runs, so both see the same date.
			var upToDate = getPolicyHistoryDate();
			var policyChanges = new GPChanges();
			// Container changes come first in the result, with template changes appended after
			// them.
			policyChanges.AddRange(ContainerReader.Read(readAdChanges));
			policyChanges.AddRange(TemplateReader.Read(readAdChanges, upToDate));
			// Commit is reached only after both readers finish; if either throws, the pocket is
			// left uncommitted.
			UnsyncedAdChanges.Commit();
			// The template reader leaves its time at MinValue when it produced no new snapshot;
			// only a real time is persisted.
			if (TemplateReader.TimeOfSnapshot != DateTime.MinValue)
			{
				SaveSnapshotTimeOfGp(TemplateReader.TimeOfSnapshot);
			}
			Trace.TraceInformation("Denetim ve gerçek zamanlı güncel denetimlerin bildirilmesi tamamlandı - toplam {0} adet değişiklik bildiriliyor", policyChanges.Count);
			TracePolicyChanges(policyChanges);
			return policyChanges;
		}

		private bool hasChanges(IEnumerable<IChange> policyChanges, IEnumerable<ADChangeElem> unsyncedChanges)
		{
			// Returns true when either source has at least one element. For example, zero
			// collected changes and two unsynced ones still give true.
			if (policyChanges != null && policyChanges.Any())
			{
				return true;
			}
			return unsyncedChanges != null && unsyncedChanges.Any();
		}

		/// <summary>
		/// Defaults to the current UTC time if no snapshot time is known.
		/// </summary>
		/// <returns></returns>
		private DateTime getPolicyHistoryDate()
		{
			// Example: after SaveSnapshotTimeOfGp stores a time, that time is returned. Before any
			// time is stored, the cut-off is the current moment in UTC.
			return TimeOfSnapshot != DateTime.MinValue ? TimeOfSnapshot : DateTime.Now.ToUniversalTime();
		}

		private void SaveSnapshotTimeOfGp(DateTime time)
		{
			Trace.TraceInformation(string.Format("Policy history DataCollectionSettings has been saved which time of snapshot:{0}", time));
			// The in-memory value is updated so that later calls on this instance use the new time
			// as their cut-off.
			TimeOfSnapshot = time;
			// The stored settings are loaded before the one field is changed, so the other stored
			// settings are saved back as they were.
			PolicyHistorySettingsManager.Load();
			PolicyHistorySettingsManager.Settings.SnapshotSettings.TimeOfSnapshot = time;
			PolicyHistorySettingsManager.Save();
		}

		/// <summary>
		/// Returns the real-time changes that have not been synchronized since the last AD collection
		/// </summary>
		/// <returns></returns>
		private IEnumerable<ADChangeElem> getUnsyncedChanges()
		{
			return UnsyncedAdChanges.Read();
		}

		private static void TracePolicyChanges(GPChanges policyChanges)
		{
			// Per-change tracing runs only at Debug level or higher, so the result list is not
			// enumerated otherwise.
			if (TraceHelper.TraceLevel >= Ellavan.Common.Services.RichTraceLevel.Debug)
			{
				policyChanges.Cast<GPChangeElem>().ToList().ForEach(TracePolicyChange);
			}
		}

		private static void TracePolicyChange(GPChangeElem policyChange)
		{
			// Each GPO is traced first, then its containers, then each container's changed
			// settings, indented one tab level deeper per step.
			TraceHelper.TraceVerbose(
				$"GPO Display Name:{policyChange.strGPODisplayName}\r\n" +
				$"\tGPO GUID: {policyChange.strGPOGuid}\r\n" +
				$"\tChange Type: {policyChange.ctChangeType}\r\n" +
				$"\tChange Time: {policyChange.ModificationTime}\r\n");
			foreach (GPChangeContainer container in policyChange.arrGPChangeContainer)
			{
				TraceHelper.TraceVerbose(
					$"\tContainer: {container.Path}\r\n" +
					$"\tContainer Change Type: {container.ctChangeType}"
				);
				foreach (GPChangeDetails detail in container.arrGPChangeDetails)
				{
					TraceHelper.TraceVerbose(
						$"\t\t{"Changed Setting"}: '{detail.strName}' -> " +
						$"{"Old Value"}: '{string.Join(",", detail.OldValue)}' " +
						$"{"New Value"}: '{string.Join(",", detail.Value)}"
					);
				}
			}
		}


		private static void TraceAdChanges(IList<ADChangeElem> adChanges)
		{
			var details = from c in adChanges
						  from e in c.arrDetails.OfType<ADChangeDetails>()
						  where !AdChangeDetailMapper.IsConvertible(e)
						  where !GpTemplateVersionDetailChangeReader.HasVersionNumber(e)
						  select e;
			Trace.TraceError("\r\n\t\tChanges to file change probably not handled:)\r\n\t\t{0}", string.Join("\r\n\t\t", details.Select(c => c.strPropName ?? string.Empty)));
		}
	}
}
