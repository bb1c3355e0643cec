/*
 * Removes repeated changes from a new batch by comparing it against a fixed snapshot of earlier
 * changes. A change found completely equal to one in history is dropped. A change that only shares
 * some details with a historical change loses just those details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal class DoublesFilter
	{
		private readonly IList<AzureAdChange> _changesHistory;

		public DoublesFilter(IEnumerable<AzureAdChange> changesHistory)
		{
			// A copy is taken, so later edits to the caller's sequence do not affect filtering.
			_changesHistory = changesHistory.ToList();
		}

		/// <summary>
		/// Method determine is changes are already exists in history. If yes -  removes it from list.
		/// </summary>
		/// <param name="newChanges"></param>
		internal void FilterChanges(IList<AzureAdChange> newChanges)
		{
			var comparer = new DiffQueryDoublesComparer();

			// Walking backwards means RemoveAt(j) shifts only entries that were already visited.
			for (var j = newChanges.Count - 1; j >= 0; j--)
			{
				var diffQueryDoubleCompareResult = DoubleCompareResult.NotEqual;

				AzureAdChange changeFromHistory = null;
				
				// History is scanned from its end, so the latest matching entry wins, and the
				// first result other than NotEqual stops the scan. With empty history, the result
				// stays NotEqual and the change is kept.
				for (var i = _changesHistory.Count - 1; i >= 0; i--)
				{
					diffQueryDoubleCompareResult = comparer.Compare(_changesHistory[i], newChanges[j]);
					if (diffQueryDoubleCompareResult.Result != DoubleCompareResult.DoubleDetailsCompareResultType.NotEqual)
					{
						changeFromHistory = _changesHistory[i];
						break;
					}
				}

				if (diffQueryDoubleCompareResult.Result == DoubleCompareResult.DoubleDetailsCompareResultType.CompletelyEqual &&
					changeFromHistory != null)
				{
					Trace.TraceInformation(String.Format(@"DoublesFilter : The change with such ObjectGuid {0}. ", changeFromHistory.ObjectGuid) +
						String.Format(@"The current Change.Action = {0} and Change.ChangeId = {1}. ", changeFromHistory.Action, changeFromHistory.ChangeId));
					newChanges.RemoveAt(j);
				}
				else if (diffQueryDoubleCompareResult.Result == DoubleCompareResult.DoubleDetailsCompareResultType.ChangeDetailsEqual &&
					changeFromHistory != null)
				{
					// Removal uses the content-keyed set from the comparison result, so any detail
					// equal by content to a matched one is removed, not just the same instance.
					newChanges[j].ChangeDetails.RemoveAll(
						detail =>
						diffQueryDoubleCompareResult.EqualChangeDetails.Contains(detail)
					);
				}
			}
		}
	}
}
