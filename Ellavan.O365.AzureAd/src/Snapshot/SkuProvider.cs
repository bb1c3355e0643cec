/*
 * Loads the SKUs of the latest snapshot as a fully read list, resolving friendly names through a
 * newly created AzureLicenseManager.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SkuProvider
	{
		public static IEnumerable<Sku> GetLastOrDefault(Guid scopeId, String shortTermArchivePath)
		{
			return GetLastOrDefault(AzureSnapshotInfoFactory.GetLastDecompressedSnapshot(scopeId, shortTermArchivePath, false, false));
		}

		public static IEnumerable<Sku> GetLastOrDefault(AzureSnapshotInfo azureSnapInfo)
		{
			List<Sku> result = new List<Sku>();

			if (azureSnapInfo != null)
			{
				// The map is disposed when this block ends, so its items are copied into the list
				// first.
				using (IFileDataMap<Guid, Sku> skus = SnapshotObjectIdMapProvider.GetMap<Sku>(azureSnapInfo, new SkuObjectTextConverter(O365.AzureAd.Licensing.AzureLicenseManager.Create())))
				{
					result.AddRange(skus);
				}
			}
			else
			{
				// With no snapshot, the list comes from the default SKU reader instead.
				result.AddRange(DiffQuery.DefaultSku.GetDefaultSkuReader());
			}

			return result;
		}
	}
}
