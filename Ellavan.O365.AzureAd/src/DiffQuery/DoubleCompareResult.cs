/*
 * Carries the outcome of comparing a new change with a historical one. When only some details
 * match, it also carries the matching details, in a set keyed by detail content.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAd.DiffQuery.Doubles;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
	internal sealed class DoubleCompareResult
	{
		public enum DoubleDetailsCompareResultType
		{
			NotEqual,
			CompletelyEqual,
			ChangeDetailsEqual
		}

		private DoubleDetailsCompareResultType _compareResult;
		private ICollection<AzureAdChangeDetail> _equalChangeDetails;
		private readonly AzureAdChangeDetailsEqualityComparer _comparer;

		public DoubleCompareResult()
		{
			_comparer = new AzureAdChangeDetailsEqualityComparer();

			// The set uses the details comparer, so Contains matches by content and not by
			// reference; DoublesFilter relies on this when removing repeated details.
			EqualChangeDetails = new HashSet<AzureAdChangeDetail>(Comparer);
		}

		public DoubleDetailsCompareResultType Result
		{
			get { return _compareResult; }
			set { _compareResult = value; }
		}

		public ICollection<AzureAdChangeDetail> EqualChangeDetails
		{
			get { return _equalChangeDetails; }
			set { _equalChangeDetails = value; }
		}

		public AzureAdChangeDetailsEqualityComparer Comparer
		{
			get { return _comparer; }
		}

		/// <summary>
		/// Each access builds a fresh instance, so a caller filling EqualChangeDetails never alters
		/// another caller's result. There is no factory for ChangeDetailsEqual, which is set
		/// through Result.
		/// </summary>
		public static DoubleCompareResult NotEqual
		{
			get { return new DoubleCompareResult { Result = DoubleDetailsCompareResultType.NotEqual }; }
		}

		public static DoubleCompareResult CompletelyEqual
		{
			get { return new DoubleCompareResult { Result = DoubleDetailsCompareResultType.CompletelyEqual }; }
		}
	}
}
