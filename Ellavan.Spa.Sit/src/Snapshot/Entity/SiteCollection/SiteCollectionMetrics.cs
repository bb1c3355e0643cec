/*
 * Full metrics for a site collection: the six values from PreSiteCollectionMetrics plus the list
 * item, document and everyone-shared object counts. The second constructor merges a pre record
 * with an optional post record and uses -1 for any count the post record does not supply.
 * IsCompleted reports whether all three later counts are present. The CSV methods carry only the
 * six pre-phase values.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal partial class SiteCollectionMetrics
	{
		private readonly bool _hasBreakInheritance;
		private readonly bool _shareByLinkEnabled;
		private readonly int _anonymousSharingSitesCount;
		private readonly int _sitesCount;
		private readonly int _emptyGroupsCount;
		private readonly int _groupsCount;
		private readonly int _listItemsCount;
		private readonly int _documentsCount;
		private readonly int _everyoneSharedObjectsCount;


		public SiteCollectionMetrics(bool hasBreakInheritance, bool shareByLinkEnabled, int anonymousSharingSitesCount, int sitesCount, int emptyGroupsCount, int groupsCount, int listItemsCount, int documentsCount, int everyoneSharedObjectsCount)
		{
			_hasBreakInheritance = hasBreakInheritance;
			_shareByLinkEnabled = shareByLinkEnabled;
			_anonymousSharingSitesCount = anonymousSharingSitesCount;
			_sitesCount = sitesCount;
			_emptyGroupsCount = emptyGroupsCount;
			_groupsCount = groupsCount;
			_listItemsCount = listItemsCount;
			_documentsCount = documentsCount;
			_everyoneSharedObjectsCount = everyoneSharedObjectsCount;
		}

		/// <summary>
		/// partialValues is required and throws ArgumentNullException if null; postValues may be
		/// null.
		/// </summary>
		public SiteCollectionMetrics(PreSiteCollectionMetrics partialValues, PostSiteCollectionMetrics postValues)
		{
			if (partialValues == null) throw new ArgumentNullException(nameof(partialValues));

			// When postValues is null, each of these three counts becomes -1. For example,
			// pre-only data gives ListItemsCount -1, DocumentsCount -1 and
			// EveryoneSharedObjectsCount -1, so IsCompleted is false.
			_listItemsCount = postValues?.ListItemsCount ?? -1;
			_documentsCount = postValues?.DocumentsCount ?? -1;
			_everyoneSharedObjectsCount = postValues?.EveryoneSharedObjectsCount ?? -1;
			_hasBreakInheritance = partialValues.HasBreakInheritance;
			_shareByLinkEnabled = partialValues.ShareByLinkEnabled;
			_anonymousSharingSitesCount = partialValues.AnonymousSharingSitesCount;
			_sitesCount = partialValues.SitesCount;
			_emptyGroupsCount = partialValues.EmptyGroupsCount;
			_groupsCount = partialValues.GroupsCount;
		}


		public bool HasBreakInheritance => _hasBreakInheritance;

		public bool ShareByLinkEnabled => _shareByLinkEnabled;

		public int AnonymousSharingSitesCount => _anonymousSharingSitesCount;

		public int SitesCount => _sitesCount;

		public int EmptyGroupsCount => _emptyGroupsCount;

		public int GroupsCount => _groupsCount;

		public int ListItemsCount => _listItemsCount;

		public int DocumentsCount => _documentsCount;

		public int EveryoneSharedObjectsCount => _everyoneSharedObjectsCount;

		/// <summary>
		/// True only when all three later counts are zero or more. A real count of 0 still counts
		/// as complete, while the -1 marker does not.
		/// </summary>
		public bool IsCompleted => ListItemsCount >= 0 && DocumentsCount >= 0 && EveryoneSharedObjectsCount >= 0;


		public static string ConvertToCsv(SiteCollectionMetrics value)
		{

			// Only six slots, in the same order as PreSiteCollectionMetrics. The three later
			// counts are not written, so a value rebuilt by ConvertFromCsv comes from the six
			// parsed fields alone.
			var values = new string[6];

			values[0] = value.HasBreakInheritance.ToString();
			values[1] = value.ShareByLinkEnabled.ToString();
			values[2] = value.AnonymousSharingSitesCount.ToString();
			values[3] = value.SitesCount.ToString();
			values[4] = value.EmptyGroupsCount.ToString();
			values[5] = value.GroupsCount.ToString();

			return CsvHelper.Join(values);
		}

		public static SiteCollectionMetrics ConvertFromCsv(string value)
		{

			var values = CsvHelper.Split(value, 6);

			// Reads the six slots back in the same order, and a malformed boolean or integer
			// throws FormatException.
			return new SiteCollectionMetrics(bool.Parse(values[0]), bool.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]), int.Parse(values[4]), int.Parse(values[5]));
		}
	}
}
