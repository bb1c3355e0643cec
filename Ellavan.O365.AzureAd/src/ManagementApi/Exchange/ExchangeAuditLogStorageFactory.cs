/*
 * Builds the path of a per-tenant SQLite cache file, then either opens a storage on it through a
 * connection string or deletes it.
 */
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Utils.SQLite;
using System;
using System.IO;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
	internal static class ExchangeAuditLogStorageFactory
	{
		public static ExchangeAuditLogDatabaseStorage CreateStorage(Guid itemId, string organizationName)
		{
			return new ExchangeAuditLogDatabaseStorage(DbCommonHelper.MakeConnectionString(GetStorageFileName(itemId, organizationName)));
		}

		public static void AnnihilateStorage(Guid itemId, string organizationName)
		{
			FileHelper.DeleteFileSafe(GetStorageFileName(itemId, organizationName));
		}

		private static string GetStorageFileName(Guid itemId, string organizationName)
		{
			// The path is "<data path>/Cache/ExchangeAuditLog.sqlite". Both CreateStorage and
			// AnnihilateStorage use it, so they act on the same file.
			return Path.Combine(Path.Combine(new RepositoryPathManager(itemId, organizationName, null).GetDataPath(), "Cache"), "ExchangeAuditLog.sqlite");
		}
	}
}
