/*
 * Collects Group Policy changes from a list of AD changes by running three sub-readers over one
 * prepared list. Read keeps only the changes whose object type GroupPolicyChangeMatcher accepts,
 * removes duplicates with PolicyIdEqualityComparer and orders the rest newest first. It passes
 * that list to the new-policy, version-detail and deleted-policy readers in turn and concatenates
 * their results in that order. All three readers share one policy history object, and Read loads
 * it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal class GpTemplateChangeReader
	{
		private readonly GroupPolicySettings groupPolicySettings;
		private readonly IPolicyHistoryCacheConfiguration groupPolicyHistory;
		private readonly ILogger logger;
		private readonly ICancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Backing value for TimeOfSnapshot; it stays DateTime.MinValue, the default, until the
		/// first Read completes.
		/// </summary>
		private DateTime summaryDupmTimeForDiff;
		private GpTemplateVersionDetailChangeReader m_oGpTemplateVersionDetailChangeReader;
		private GpTemplateNewPolicyChangeReader m_oGpTemplateNewIndeterminatePolicyChangeReader;
		private GpTemplateDeletedPolicyChangeReader m_oGpTemplateDeletedPolicyChangeReader;

		public GpTemplateChangeReader(GroupPolicySettings p_groupPolicySettings,
		                              IGpSnapshotCollector p_snapshotCollector,
		                              IGpoVersionReader p_gpoVersionReader,
		                              IPolicyHistoryCacheConfiguration p_groupPolicyHistory,
		                              ILogger p_logger,
		                              ICancellationTokenSource p_cancellationToken,
		                              ISnapshotInformationManager p_snapshotInformationManager,
		                              IGpReportReader p_gpReportReader,
		                              IUnsyncedAdChangesPocketAccessor p_unsyncedAdChangesPocketAccessor,
		                              Repository p_repository)
		{
			groupPolicySettings = p_groupPolicySettings;
			groupPolicyHistory = p_groupPolicyHistory;
			logger = p_logger;
			cancellationTokenSource = p_cancellationToken;

			// The sub-readers are built once and reused by every Read call. Each gets the same
			// settings, logger, cancellation source and history object, so history changes made by
			// one reader are visible to the others.
			GpTemplateVersionDetailChangeReader = new GpTemplateVersionDetailChangeReader(groupPolicySettings,
			                                                                              p_snapshotCollector,
			                                                                              logger,
			                                                                              cancellationTokenSource,
			                                                                              p_gpoVersionReader,
			                                                                              p_groupPolicyHistory,
			                                                                              p_snapshotInformationManager,
			                                                                              p_gpReportReader,
			                                                                              p_unsyncedAdChangesPocketAccessor,
			                                                                              p_repository);

			GpTemplateNewPolicyChangeReader = new GpTemplateNewPolicyChangeReader(groupPolicySettings,
			                                                                      p_snapshotCollector,
			                                                                      p_gpoVersionReader,
			                                                                      logger,
			                                                                      cancellationTokenSource,
			                                                                      p_groupPolicyHistory,
			                                                                      p_snapshotInformationManager,
			                                                                      p_gpReportReader,
			                                                                      p_unsyncedAdChangesPocketAccessor,
			                                                                      p_repository);

			// The deleted-policy reader takes fewer dependencies: no snapshot collector, version
			// reader, unsynced-changes accessor or repository.
			GpTemplateDeletedPolicyChangeReader = new GpTemplateDeletedPolicyChangeReader(groupPolicySettings,
				logger, cancellationTokenSource, p_groupPolicyHistory, p_snapshotInformationManager, p_gpReportReader);
		}

		/// <summary>
		/// Read overwrites any value a caller assigns here.
		/// </summary>
		public DateTime TimeOfSnapshot
		{
			get => summaryDupmTimeForDiff;
			set => summaryDupmTimeForDiff = value;
		}

		private GpTemplateVersionDetailChangeReader GpTemplateVersionDetailChangeReader
		{
			get => m_oGpTemplateVersionDetailChangeReader;
			set => m_oGpTemplateVersionDetailChangeReader = value;
		}

		private GpTemplateNewPolicyChangeReader GpTemplateNewPolicyChangeReader
		{
			get => m_oGpTemplateNewIndeterminatePolicyChangeReader;
			set => m_oGpTemplateNewIndeterminatePolicyChangeReader = value;
		}

		private GpTemplateDeletedPolicyChangeReader GpTemplateDeletedPolicyChangeReader
		{
			get => m_oGpTemplateDeletedPolicyChangeReader;
			set => m_oGpTemplateDeletedPolicyChangeReader = value;
		}

		public GPChanges Read(IList<ADChangeElem> changes, DateTime oldSnapshotTime)
		{
			var result = new GPChanges();

			// Loads the shared history before any sub-reader runs, so all readers start from the
			// stored state; the deleted-policy reader later removes entries from this same object.
			this.groupPolicyHistory.Load();

			var allowedChange = changes.Where(p_change => GroupPolicyChangeMatcher.IsGroupPolicyChange(p_change.strObjectType));

			// Distinct keeps the first occurrence in incoming order, and only the survivors are
			// then sorted by ModificationTime. Which duplicate remains therefore depends on input
			// order, not on time. ToList runs the query once, so the three readers share one list
			// instead of each re-running the filter and sort.
			var allowedChangesOrder = Distinct(allowedChange).OrderByDescending(p_change => p_change.ModificationTime).ToList();

			// The new-policy and version-detail readers run before the deleted-policy reader,
			// which removes history entries and saves them.
			result.AddRange(this.GpTemplateNewPolicyChangeReader.Read(allowedChangesOrder, oldSnapshotTime));
			result.AddRange(this.GpTemplateVersionDetailChangeReader.Read(allowedChangesOrder, oldSnapshotTime));
			result.AddRange(this.GpTemplateDeletedPolicyChangeReader.Read(allowedChangesOrder, oldSnapshotTime));

			// Only the two readers that expose TimeOfSnapshot take part. For example, 10:00 from
			// the version reader and 10:05 from the new-policy reader give 10:05.
			TimeOfSnapshot = new[] {this.GpTemplateVersionDetailChangeReader.TimeOfSnapshot, this.GpTemplateNewPolicyChangeReader.TimeOfSnapshot}.Max();

			return result;
		}

		private IEnumerable<ADChangeElem> Distinct(IEnumerable<ADChangeElem> p_allowedChange)
		{
			return p_allowedChange.Distinct(new PolicyIdEqualityComparer());
		}
	}
}
