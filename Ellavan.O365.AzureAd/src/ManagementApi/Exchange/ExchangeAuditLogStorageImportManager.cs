/*
 * Rebuilds a tenant's Exchange audit log cache from scratch. It deletes the SQLite file and opens
 * a new storage. It then imports each event file in the earliest-to-latest range from two
 * repositories: the long-term audit log path and the short-term tenant path, merged by a composite
 * manager. lastEventTimeWritten reports the last event time of the last file imported.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
	internal class ExchangeAuditLogStorageImportManager
	{
		public static void ImportExchangeAuditLog(Guid itemId, string organizationName, DateTime earliest, DateTime latest, string tempPath, out DateTime lastEventTimeWritten)
		{
			// Stays at MinValue when no file falls in the range.
			lastEventTimeWritten = DateTime.MinValue;
			RepositoryExchangeTenantPathManager repositoryExchangeTenantPathManager = new RepositoryExchangeTenantPathManager(organizationName, tempPath);
			MaapiRepositoryManager maapiRepositoryManager = new MaapiRepositoryManager(new ExchangeAuditLogRepositoryPathManager(itemId, organizationName).GetAuditLogPath());
			MaapiRepositoryManager repositoryManager = new MaapiRepositoryManager(repositoryExchangeTenantPathManager.GetExchangeTenantShortTermPath());
			CompositeRepositoryManager compositeRepositoryManager = new CompositeRepositoryManager(new List<IEventFileRepositoryManager>()
			{
				maapiRepositoryManager,
				repositoryManager
			});
			// Deleting first means the new storage starts empty rather than adding to old rows.
			ExchangeAuditLogStorageFactory.AnnihilateStorage(itemId, organizationName);
			using (ExchangeAuditLogDatabaseStorage exchangeAuditLogDatabaseStorage = ExchangeAuditLogStorageFactory.CreateStorage(itemId, organizationName))
			{
				foreach (EventFile file in compositeRepositoryManager.GetFiles(earliest, latest))
				{
					// ImportFile commits each file on its own; an exception stops the loop and
					// leaves the storage to be disposed.
					ExchangeAuditLogDatabaseStorageImporter.ImportFile(exchangeAuditLogDatabaseStorage, file.FileName);
					// Set only after ImportFile returns, so it follows the last file imported in
					// the order GetFiles yields.
					lastEventTimeWritten = file.LastEventTimeWritten;
				}
			}
		}
	}
}
