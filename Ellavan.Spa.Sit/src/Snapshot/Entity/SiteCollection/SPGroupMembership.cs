/*
 * Immutable link between a principal id and a group id. It is written as a two-field CSV line and
 * parsed back in the same order.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

// ReSharper disable once CheckNamespace

namespace Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection
{
	internal class SPGroupMembership
	{
		private readonly int _principalId;
		private readonly int _spGroupId;


		public SPGroupMembership(int principalId, int spGroupId)
		{
			_principalId = principalId;
			_spGroupId = spGroupId;
        }


		public int PrincipalId => _principalId;

		public int SpGroupId => _spGroupId;


		public static string ConvertToCsv(SPGroupMembership value)
		{

			var values = new string[2];

			values[0] = value.PrincipalId.ToString();
			values[1] = value.SpGroupId.ToString();

			return CsvHelper.Join(values);
		}

		public static SPGroupMembership ConvertFromCsv(string value)
		{

			// Slot 0 always holds the principal and slot 1 the group. Swapping them in only one of
			// the two methods would invert every membership on reload.
			var values = CsvHelper.Split(value, 2);

			return new SPGroupMembership(int.Parse(values[0]), int.Parse(values[1]));
		}
	}
}
