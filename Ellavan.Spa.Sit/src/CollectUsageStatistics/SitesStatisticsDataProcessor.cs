using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Sit.CollectUsageStatistics.AuditItem;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
	internal class SitesStatisticsDataProcessor
	{
		private CancellationToken _cancellationToken;
		private readonly ILog _logger;

		public SitesStatisticsDataProcessor(CancellationToken cancellationToken, ILog logger)
		{
			_cancellationToken = Throw.IfNullElseReturn(cancellationToken, $"{nameof(cancellationToken)} is null");
			_logger = Throw.IfNullElseReturn(logger, $"{nameof(logger)} is null");
		}

		/// <summary>
		/// Counts and sums only sites that have gathered fields and are not read-only. Cancellation
		/// propagates to the caller; any other failure is logged and yields both count and usage as
		/// null.
		/// </summary>
		public SitesStatistics GetSitesStatistics(HashSet<SiteAuditItem> sites, IReadOnlyDictionary<Guid, StatisticsSiteAuditItem> storeWithGathedSitesFields)
		{
			try
			{
				_cancellationToken.ThrowIfCancellationRequested();

				var filteredSites = sites.Where(x => storeWithGathedSitesFields.ContainsKey(x.Id) && !storeWithGathedSitesFields[x.Id].IsReadOnly).ToHashSet();
				var sitesCount = filteredSites.Count;

				var storageUsage = CalculateStorageUsage(filteredSites, storeWithGathedSitesFields);
				// Megabytes are rounded to a whole number with halves away from zero, so 2.5
				// becomes 3 and 1.4 becomes 1. A failed sum leaves usage null.
				long? storageUsageMb = storageUsage == null ? null : (long?)Math.Round(storageUsage.Value, MidpointRounding.AwayFromZero);

				var sitesStatistics = new SitesStatistics(storageUsageMb, sitesCount);

				return sitesStatistics;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Error has occurred during calculation sites statistics", ex);
				return new SitesStatistics(null, null);
			}
		}

		private double? CalculateStorageUsage(IEnumerable<SiteAuditItem> sites, IReadOnlyDictionary<Guid, StatisticsSiteAuditItem> storeWithGathedSitesFields)
		{
			try
			{
				_cancellationToken.ThrowIfCancellationRequested();

				// A failure here nulls only the storage usage; the site count is still reported.
				return sites.Where(x => storeWithGathedSitesFields.ContainsKey(x.Id)).Sum(x => storeWithGathedSitesFields[x.Id].StorageUsage.ConvertBytesToMegabytes());
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Error has occurred during calculation sites storage usage.", ex);
				return null;
			}
		}
	}
}
