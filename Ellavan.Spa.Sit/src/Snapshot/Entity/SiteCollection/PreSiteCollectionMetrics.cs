/*
 * Holds six site-collection figures as an immutable record and converts it to and from one CSV
 * line. ConvertToCsv writes the fields in a fixed order, and ConvertFromCsv reads them back by the
 * same positions, so the two methods must change together. SiteCollectionMetrics takes an instance
 * of this record to fill its first six values.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class PreSiteCollectionMetrics
	{
		private readonly bool _hasBreakInheritance;
		private readonly bool _shareByLinkEnabled;
		private readonly int _anonymousSharingSitesCount;
		private readonly int _sitesCount;
		private readonly int _emptyGroupsCount;
		private readonly int _groupsCount;


		public PreSiteCollectionMetrics(bool hasBreakInheritance, bool shareByLinkEnabled, int anonymousSharingSitesCount, int sitesCount, int emptyGroupsCount, int groupsCount)
		{
			_hasBreakInheritance = hasBreakInheritance;
			_shareByLinkEnabled = shareByLinkEnabled;
			_anonymousSharingSitesCount = anonymousSharingSitesCount;
			_sitesCount = sitesCount;
			_emptyGroupsCount = emptyGroupsCount;
			_groupsCount = groupsCount;
		}


		public bool HasBreakInheritance => _hasBreakInheritance;

		public bool ShareByLinkEnabled => _shareByLinkEnabled;

		public int AnonymousSharingSitesCount => _anonymousSharingSitesCount;

		public int SitesCount => _sitesCount;

		public int EmptyGroupsCount => _emptyGroupsCount;

		public int GroupsCount => _groupsCount;


		public static string ConvertToCsv(PreSiteCollectionMetrics value)
		{

			// The slot order is the line format. Slots 0–1 are booleans written as "True"/"False",
			// and slots 2–5 are integers.
			var values = new string[6];

			values[0] = value.HasBreakInheritance.ToString();
			values[1] = value.ShareByLinkEnabled.ToString();
			values[2] = value.AnonymousSharingSitesCount.ToString();
			values[3] = value.SitesCount.ToString();
			values[4] = value.EmptyGroupsCount.ToString();
			values[5] = value.GroupsCount.ToString();

			return CsvHelper.Join(values);
		}

		public static PreSiteCollectionMetrics ConvertFromCsv(string value)
		{

			// Passes the same field count that ConvertToCsv writes. bool.Parse and int.Parse throw
			// FormatException on a malformed field, so a bad line fails instead of yielding
			// defaults.
			var values = CsvHelper.Split(value, 6);

			return new PreSiteCollectionMetrics(bool.Parse(values[0]), bool.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]), int.Parse(values[4]), int.Parse(values[5]));
		}
	}
}
