/*
 * Turns deleted Group Policy objects found in AD changes into reported changes read from the last
 * saved snapshot that still lists them. Read filters the deleted group policy changes, converts
 * each one and takes its display name from the AD properties when present. For each change it
 * finds a snapshot through the report reader and reads the change from that snapshot's report. It
 * then removes the policy from the shared history and saves. Policies found in no snapshot are
 * traced and skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProviders;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal class GpTemplateDeletedPolicyChangeReader
	{
		private readonly GroupPolicySettings groupPolicySettings;
		private readonly ILogger logger;
		private readonly ICancellationTokenSource cancellationTokenSource;
		private readonly IPolicyHistoryCacheConfiguration groupPolicyHistory;
		private readonly ISnapshotInformationManager snapshotInformationManager;
		private readonly IGpReportReader gpReportReader;

		public GpTemplateDeletedPolicyChangeReader(GroupPolicySettings p_groupPolicySettings,
		                                           ILogger p_logger,
		                                           ICancellationTokenSource p_cancellationToken,
		                                           IPolicyHistoryCacheConfiguration p_groupPolicyHistory,
		                                           ISnapshotInformationManager p_snapshotInformationManager,
		                                           IGpReportReader p_gpReportReader)
		{
			this.groupPolicySettings = p_groupPolicySettings;
			this.logger = p_logger;
			this.cancellationTokenSource = p_cancellationToken;
			this.groupPolicyHistory = p_groupPolicyHistory;
			this.snapshotInformationManager = p_snapshotInformationManager;
			this.gpReportReader = p_gpReportReader;
		}

		public GPChanges Read(IList<ADChangeElem> changes, DateTime oldSnapshotTime)
		{
			var result = new GPChanges();

			result.AddRange(ReadChanges(GetDeletedChannels(changes)));

			return result;
		}

		public static bool IsDeletedPolicyChange(ADChangeElem p_change)
		{
			return p_change.ctChangeType == ChangeType.Deleted && GroupPolicyChangeMatcher.IsGroupPolicyChange(p_change.strObjectType);
		}

		public static string TryGetDisplayName(ADChangeElem p_change)
		{
			// Returns an empty string when the property is absent, and callers treat empty as no
			// name.
			if (!p_change.htRWObjProps.Contains(Constans.DisplayNameKey))
			{
				return string.Empty;
			}

			return (p_change.htRWObjProps[Constans.DisplayNameKey] as ADProp).m_value;
		}

		private IEnumerable<GPChangeElem> GetDeletedChannels(IList<ADChangeElem> p_changes)
		{
			// The query is lazy, so conversion and name filling happen only as ReadChanges
			// enumerates it.
			return p_changes.Where(p_change => IsDeletedPolicyChange(p_change)).Select(p_change =>
			{
				var deleted = GroupPolicyChangeConvertor.ConvertTo(p_change);
				TryFillDisplayName(deleted, p_change);
				return deleted;
			});
		}

		private static void TryFillDisplayName(GPChangeElem p_change, ADChangeElem p_adChange)
		{
			var displayName = TryGetDisplayName(p_adChange);

			// An empty or missing name leaves the name the converter set.
			if (string.IsNullOrEmpty(displayName))
			{
				return;
			}

			p_change.strGPODisplayName = displayName;
		}

		private GPChanges ReadChanges(IEnumerable<GPChangeElem> p_changes)
		{
			GPChangeElem deletedChange = default(GPChangeElem);

			var result = new GPChanges();

			foreach (var deleted in p_changes)
			{
				deletedChange = deleted;

				ISnapshotInformation needSnapshot;
				// A policy missing from every snapshot is skipped, and its history entry is kept.
				if (!TryFindSnapshot(groupPolicySettings, deletedChange.strGPOGuid, out needSnapshot))
				{
					Trace.TraceWarning(Constans.CantFindSnapshotForErrorMessage + deletedChange.strGPOGuid);
					continue;
				}

				result.AddRange(ReadSnapshotChanges(deletedChange, needSnapshot));

				// Runs whenever a snapshot was found, whether or not ReadSnapshotChanges added a
				// change. Saving after each policy keeps earlier removals stored if a later
				// iteration throws, for example when new Guid gets a non-GUID string.
				this.groupPolicyHistory.Remove(new Guid(deletedChange.strGPOGuid));
				this.groupPolicyHistory.Save();
			}

			return result;
		}

		private GPChanges ReadSnapshotChanges(GPChangeElem p_deletedChange, ISnapshotInformation p_snapshot)
		{
			Trace.TraceInformation(Constans.StartGetChangesMessage);
			var newChanges = new GPChanges();
			var displayName = p_deletedChange.strGPODisplayName;

			// This snapshot was chosen because its report lists the GUID, so First is expected to
			// find that entry.
			var reportedGpt = this.gpReportReader.Read(p_snapshot.Name).First(p_gpo => p_deletedChange.strGPOGuid.EqualsCaseInsensitive(p_gpo.m_strGUID));

			Trace.TraceInformation(Constans.TryReadGptBackUpMessage + p_deletedChange.strGPOGuid + Constans.AttemptEndWord);
			Trace.TraceInformation(Constans.SnapshotNameMessage + p_snapshot.Name + Constans.AttemptEndWord);

			try
			{
				this.gpReportReader.ReadChanges(p_deletedChange, reportedGpt, ChangeType.Deleted);
				// The AD display name captured before ReadChanges wins over the report's name. For
				// example, AD name Finance with report name Old gives Finance, while an empty AD
				// name keeps Old.
				p_deletedChange.strGPODisplayName = string.IsNullOrEmpty(displayName) ? p_deletedChange.strGPODisplayName : displayName;
				newChanges.Add(p_deletedChange);
			}
			catch (Exception e)
			{
				// The failure is logged twice, as a dumps error and as a failed service record for
				// the scope. The change is left out, so the result is empty.
				BaseSnapshotGroupPolicyChangesProvider.LogDumpsError(this.logger, this.groupPolicySettings.ScopeSettings.Name, e.Message);
				this.logger.LogRecord(new ServiceRecord(e.Message, this.groupPolicySettings.ScopeSettings.Name, Status.Failed, ChangeProviderType.GroupPolicy.ToString()));
			}

			return newChanges;
		}

		private bool TryFindSnapshot(GroupPolicySettings p_settings, string p_guid, out ISnapshotInformation p_snapshotInformation)
		{
			// LastOrDefault picks the last snapshot, in the order Snapshots yields them, whose
			// report lists the GUID. One lookup may read many snapshot reports.
			p_snapshotInformation = this.snapshotInformationManager.Snapshots.LastOrDefault(p_info => TryFindGuidInSnapshot(p_info, p_guid));
			return p_snapshotInformation != null;
		}

		private bool TryFindGuidInSnapshot(SnapshotInformation p_info, string p_locaLtePath)
		{
			// The comparison is ordinal and ignores case, so GUID strings that differ only in
			// letter case match.
			return this.gpReportReader.Read(p_info.Name).Any(p_gpo => p_locaLtePath.EqualsOrdinalIgnoreCase(p_gpo.m_strGUID));
		}
	}
}
