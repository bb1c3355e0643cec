/*
 * Reads and updates records in a file-based auxiliary cache that maps a tenant and application URI
 * to a tenant id and application id. Both methods build the same key from the tenant part of the
 * user name. A value stored by UpdateFileCacheRecord can therefore be found by TryReadFileCache
 * with the same user name and appUri.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;

namespace Ellavan.Common.MsGraphConnectionHelper
{
	public class MsGraphFileCacheUtils
	{
		public static bool TryReadFileCache(string cacheFile, string userName, ref string appId, ref string tenantId, string appUri)
		{
			if (string.IsNullOrEmpty(cacheFile) || !File.Exists(cacheFile))
				return false;

			Trace.TraceInformation("try reading {0} for cached tenantId, clientID", cacheFile);


			AzureAuxiliaryCacheRecord cacheRecord = null;
			// The key joins the extracted tenant, '_rootSite_' and appUri; a tenant of 't1' and
			// appUri 'u' give 't1_rootSite_u'.
			string recordKey = TenantUtils.ExctractTenantFromUserName(userName) + "_rootSite_" + appUri;
			bool bresult = AzureAuxiliaryCacheHelper.TryReadCacheRecord(cacheFile, recordKey, ref cacheRecord,
				MsGraphCloudConnection.DefaultTimeBeforExpireInterval);
			// Succeeds only when a record is found and both ids are non-empty; on every other path
			// appId and tenantId keep the caller's values.
			if (bresult)
			{
				if (cacheRecord != null)
				{
					if (!string.IsNullOrEmpty(cacheRecord.applicationAppId) && !string.IsNullOrEmpty(cacheRecord.tenantId))
					{
						Trace.TraceInformation("identityModelCache resolved to exactly one userToken");

						appId = cacheRecord.applicationAppId;
						tenantId = cacheRecord.tenantId;

						return true;
					}
				}
			}

			Trace.TraceInformation("Failed to get tenantId, clientID from AzureAuxiliaryCache store");
			return false;

		}

		public static void UpdateFileCacheRecord(string cacheFile, string userName, string tenantId, string appId, string appUri)
		{
			if (string.IsNullOrEmpty(cacheFile))
				return;
			Trace.TraceInformation("trying to update file Auth cache {0} with new record", cacheFile);
			try
			{
				string tenantName = TenantUtils.ExctractTenantFromUserName(userName);
				string key = tenantName + "_rootSite_" + appUri;
				AzureAuxiliaryCacheRecord cacheRecord = null;
				// Reading the existing record first keeps its other fields; a new record is
				// created only when none can be read.
				if(!AzureAuxiliaryCacheHelper.TryReadCacheRecord(cacheFile, key, ref cacheRecord, 
					MsGraphCloudConnection.DefaultTimeBeforExpireInterval))
				{
					cacheRecord = new AzureAuxiliaryCacheRecord();
				}
				cacheRecord.tenantId = tenantId;
				cacheRecord.applicationAppId = appId;
				cacheRecord.tenantName = tenantName;
				AzureAuxiliaryCacheHelper.PutCacheRecord(cacheFile, key, cacheRecord,
					MsGraphCloudConnection.DefaultTimeBeforExpireInterval);
			}
			catch (Exception er)
			{
				Trace.TraceWarning("Failed to store new record to file Auth cache {0}, {1}", cacheFile, er.ToString());
			}
		}

	}
}
