/*
 * Keeps only the groups whose ResourceProvisioningOptions list contains "Team" in any letter case.
 * As with IFilter elsewhere, true from Filter means the item is excluded.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	using Auditing.Services;
	using Common.AzureApi.Common;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class TeamsGroupFilter : IFilter<IGraphGroup>
	{
		public static string ResourceProvisioningOptionsValue = "Team";

		/// <summary>
		/// A null or empty options list excludes the group. ["team"] keeps it, while ["Other"]
		/// excludes it.
		/// </summary>
		public bool Filter(IGraphGroup item)
		{
			if (item.ResourceProvisioningOptions == null)
				return true;

			if (item.ResourceProvisioningOptions.Count < 1)
				return true;

			if (item.ResourceProvisioningOptions.Contains(
				ResourceProvisioningOptionsValue,
				StringComparer.OrdinalIgnoreCase))
				return false;

			return true;
		}

		public IEnumerable<IGraphGroup> Filter(IEnumerable<IGraphGroup> items)
		{
			// Lazy: the filter runs only as the result is enumerated.
			return items.Where(_ => !Filter(_));
		}

		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{

		}
	}
}
