namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using Ellavan.ADA.AuditDataModel;

	/// <summary>
	/// Removes exact duplicate details within each change, then drops later changes that equal an
	/// earlier neighbour in the sorted order; any failure is only traced and leaves the list as far
	/// as it got.
	/// </summary>
	public class ActiveDirectoryChangesDuplicateFilter
	{
		private ADChangeElemComparer comparer;

		public ActiveDirectoryChangesDuplicateFilter()
		{
			this.comparer = new ADChangeElemComparer();
		}

		public void FilterDuplicateChangesAndDetails(IList<ADChangeElem> changes)
		{
			Trace.TraceInformation("ADChanges deduplicate. Filtering duplicated changes and details");

			if (changes == null || changes.Count < 1)
			{
				Trace.TraceInformation("No changes to process");
				return;
			}

			// A single change has nothing to compare against, so only its own details are
			// deduplicated and bDeleted marks are not applied.
			if (changes.Count == 1)
			{
				Trace.TraceInformation("ADChanges deduplicate. One change in input");
				DestinctChangeDetails(changes[0]); // remove duplicated entries in current change
				return;
			}

			try
			{
				// Sorting by the comparer groups candidate duplicates into runs; the inner loop
				// below relies on this and stops at the first neighbour that compares unequal.
				this.OrderChangesForComparison(changes);

				foreach (var change in changes)
				{
					this.DestinctChangeDetails(change);
				}

				// every removed duplicated entry from changes moves position of change by +1 => so we must start comparison from the end
				for (int i = changes.Count - 1; i >= 1; i--)
				{
					ADChangeElem change = changes[i];

					for (int j = i - 1; j >= 0 && this.comparer.Compare(change, changes[j]) == 0; j--) // compare only with prev change in the chain of the same changes
					{
						ADChangeElem changeToTest = changes[j];

						if (this.IsEquals(change, changeToTest))
						{
							changes.RemoveAt(i);
							// here we break after we remove change as we don't need to compare it with others
							break;
						}
					}
				}

				// Modified changes whose details were all marked bDeleted during comparison are
				// dropped here, so this must run after the pairwise loop.
				ActiveDirectoryChangesService.Applay_bDeleted(changes);
			}
			catch (Exception ex)
			{
				// Ошибки игнорируем, нехай обрабатывается как обычно
				Trace.TraceWarning("FilterDuplicateChangesAndDetails Error {0}", ex.ToString());
			}

			Trace.TraceInformation("ADChanges deduplicate done");
		}

		private void OrderChangesForComparison(IList<ADChangeElem> changes)
		{
			// Sort all changes so that equal changes stand next to each other
			var sorted = changes.OrderBy(change => change, this.comparer).ToList();
			changes.Clear();
			changes.AddRange(sorted);
		}

		/// <summary>
		/// Walks from the end so RemoveAt does not shift details still to be visited; the last copy
		/// of each repeated detail is kept, earlier copies go.
		/// </summary>
		private void DestinctChangeDetails(ADChangeElem change)
		{
			var hashedDetails = new HashSet<ADChangeDetails>(new DetailsEqualityComparer());
			for (int i = change.arrDetails.Count - 1; i >= 0; i--)
			{
				ADChangeDetails det = (ADChangeDetails)change.arrDetails[i];
				if (!hashedDetails.Add(det))
				{
					change.arrDetails.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Marks details of main that also appear in duplicated; never reports the changes as
		/// equal, so both stay and only marked details are removed later.
		/// </summary>
		private void DedupeDetails(ADChangeElem main, ADChangeElem duplicated)
		{
			foreach (ADChangeDetails det1 in main.arrDetails)
			{
				foreach (ADChangeDetails det2 in duplicated.arrDetails)
				{
					if (!det1.bDeleted && det1.bFromEvent && det2.bFromEvent)
					{
						det1.bDeleted = IsEquals(det1, det2);
					}
				}
			}
		}

		/// <summary>
		/// Set lookup replaces the nested loop of DedupeDetails. Only details from events and not
		/// yet marked count. Returns true when every detail of firstChange was marked, e.g. 3 of 3;
		/// an empty detail list also gives true (0 == 0).
		/// </summary>
		private bool DedupeDetais_Hashes(ADChangeElem firstChange, ADChangeElem secondChange)
		{
			var setOfDetails = new HashSet<ADChangeDetails>(new DetailsEqualityComparer());

			// Throw all details from Second event to Hash Set object
			foreach (ADChangeDetails det2 in secondChange.arrDetails)
			{
				setOfDetails.Add(det2);
			}

			// Iterate details in First event, if there is an equal entry - mark it for deletion , same entry in Second event will be deleted by the caller - "FilterDuplicateChangesAndDetails"
			var deletedCounter = 0;
			foreach (ADChangeDetails det1 in firstChange.arrDetails)
			{
				if (!det1.bDeleted && det1.bFromEvent && setOfDetails.Contains(det1))
				{
					det1.bDeleted = true;
					deletedCounter++;
				}
			}

			// If all details of First event were marked for deletion, the caller will delete First event
			return deletedCounter == firstChange.arrDetails.Count;
		}

		private bool IsEquals(ADChangeElem source, ADChangeElem culprit)
		{
			if (source.ctChangeType != culprit.ctChangeType)
			{
				return false;
			}

			// verify the target objects
			switch (source.ctChangeType)
			{
					case ChangeType.AD_CHANGE_LOGONLOGOFF:
					case ChangeType.AD_CHANGE_COMPUTERSTATUS:
					// Logon and status changes are equal when both timestamps and the who/where
					// string match; all other types except Modified never count as equal.
					return source.when == culprit.when &&
						   source.WhenChanged == culprit.WhenChanged &&
						   CompareWhoChangedChereChanged(source.hWhoChanged, source.hWhereChanged, culprit.hWhoChanged, culprit.hWhereChanged);

				case ChangeType.AD_CHANGE_MODIFIED:
					// With the registry switch on, a true result makes the caller remove the later
					// change even though its details were only marked on the earlier one.
					if (Singleton<Registry.RegistryKeysManager>.Instance.ADChangeReporterKeys.LargeDataOptimizationEnabled)
					{
						return this.DedupeDetais_Hashes(source, culprit);
					}
					else
					{
						this.DedupeDetails(source, culprit);
						return false;
					}
			}

			return false;
		}

		/// <summary>
		/// Text fields compare ignoring case; WhenChanged compares exactly. Must agree with
		/// GetHashCode below, which hashes a subset of these fields.
		/// </summary>
		private static bool IsEquals(ADChangeDetails changeDetailsSrc, ADChangeDetails changeDetailsDst)
		{
			if (string.Equals(changeDetailsSrc.strPropName_Full, changeDetailsDst.strPropName_Full, StringComparison.OrdinalIgnoreCase) && 
				string.Equals(changeDetailsSrc.strPropName, changeDetailsDst.strPropName, StringComparison.OrdinalIgnoreCase) && 
				string.Equals(changeDetailsSrc.strOldVal, changeDetailsDst.strOldVal, StringComparison.OrdinalIgnoreCase) && 
				string.Equals(changeDetailsSrc.strNewVal, changeDetailsDst.strNewVal, StringComparison.OrdinalIgnoreCase) && 
				string.Equals(changeDetailsSrc.strOmitDetail, changeDetailsDst.strOmitDetail, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(changeDetailsSrc.WhenChanged, changeDetailsDst.WhenChanged, StringComparison.Ordinal) &&
				changeDetailsSrc.when == changeDetailsDst.when && 
				changeDetailsSrc.bFromEvent == changeDetailsDst.bFromEvent)
			{
				if (CompareWhoChangedChereChanged(changeDetailsSrc.hWhoChanged, changeDetailsSrc.hWhereChanged, changeDetailsDst.hWhoChanged, changeDetailsDst.hWhereChanged))
				{
					return true;
				}
			}

			return false;
		}

		private static bool CompareWhoChangedChereChanged(Hashtable whoChanged1, Hashtable whereChanged1, Hashtable whoChanged2, Hashtable whereChanged2)
		{
			return string.Equals(
				ADChanges.GetWhoChangedString(whoChanged1, whereChanged1, true, true),
				ADChanges.GetWhoChangedString(whoChanged2, whereChanged2, true, true),
				StringComparison.OrdinalIgnoreCase);
		}

		private sealed class DetailsEqualityComparer : IEqualityComparer<ADChangeDetails>
		{
			public bool Equals(ADChangeDetails x, ADChangeDetails y)
			{
				return ActiveDirectoryChangesDuplicateFilter.IsEquals(x, y);
			}

			public int GetHashCode(ADChangeDetails details)
			{
				// Lower-casing matches the case-insensitive Equals. Throws if any hashed string or
				// Subjects is null.
				int hash = details.strPropName_Full.ToLower().GetHashCode() ^
						   details.strOldVal.ToLower().GetHashCode() ^
						   details.strNewVal.ToLower().GetHashCode() ^
						   details.WhenChanged.GetHashCode() ^
						   details.when.GetHashCode() ^
						   details.bFromEvent.GetHashCode();

				return hash ^ details.Subjects.Aggregate(0, (current, subject) => current ^ subject.GetHashCode());
			}
		}
	}
}
