/*
 * Reads and writes the local cache file that holds the native app id and the tenant id. Both
 * methods build the key from the tenant part of the user name and the source's unique URI, so a
 * read only finds records written for the same tenant and source. Both pass 60 to the cache
 * helper.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class FileCacheUtils
    {
        #region local file cache
		/// <returns>valid native app can be used</returns>
		public static bool TryReadFileCache(string cacheFile, string userName, IAzureApplicationCreationSource source, ref string appId, ref string tenantId, ref bool usePowershellOnly)
		{
			if (string.IsNullOrEmpty(cacheFile) || !File.Exists(cacheFile))
				return false;

			Trace.TraceInformation($"FileCacheUtils::TryReadFileCache() : Try to read file {cacheFile}...");

			AzureAuxiliaryCacheRecord cacheRecord = null;
			
			// With tenant part T and URI U, the key is "T:U".
			string cacheKey = $"{TenantUtils.ExctractTenantFromUserName(userName)}:{source.GetUniqueUri()}";

            if (AzureAuxiliaryCacheHelper.TryReadCacheRecord(cacheFile, cacheKey, ref cacheRecord, 60))
			{
				// A record missing either the application id or the tenant id counts as a miss,
				// and the ref values are left unchanged.
				if (cacheRecord != null && !string.IsNullOrEmpty(cacheRecord.applicationAppId) && !string.IsNullOrEmpty(cacheRecord.tenantId))
				{
					Trace.TraceInformation($"FileCacheUtils::TryReadFileCache() : Native app was found in cache file.");
					appId = cacheRecord.applicationAppId;
					tenantId = cacheRecord.tenantId;
                    usePowershellOnly = cacheRecord.usePowershellOnly;
					return true;
				}
			}

			Trace.TraceInformation($"FileCacheUtils::TryReadFileCache() : No valid application id was found in file.");
			return false;
		}


		public static void UpdateFileCacheRecord(string cacheFile, string userName, string tenantId, string appId, IAzureApplicationCreationSource source)
		{
			// An empty path turns off writes, just as it turns off reads.
			if(string.IsNullOrEmpty(cacheFile))
				return;

			Trace.TraceInformation($"ConnectionFactory::UpdateFileCacheRecord() : Trying to update cache file {cacheFile}...");
			try
			{
				string tenantName = TenantUtils.ExctractTenantFromUserName(userName);
				string cacheKey = $"{tenantName}:{source.GetUniqueUri()}";

				AzureAuxiliaryCacheRecord cacheRecord = null;
                // An existing record is reused, so the fields not set below, usePowershellOnly and
                // serviceAppId, keep their stored values.
                if (true == AzureAuxiliaryCacheHelper.TryReadCacheRecord(cacheFile, cacheKey, ref cacheRecord, 60))
                {
                    // Just overwrite the entry
                }
				else
                {
					cacheRecord = new AzureAuxiliaryCacheRecord();
				}

				cacheRecord.tenantId = tenantId;
				cacheRecord.applicationAppId = appId;
				cacheRecord.tenantName = tenantName;
				
				AzureAuxiliaryCacheHelper.PutCacheRecord(cacheFile, cacheKey, cacheRecord, 60);
			}
			catch(Exception ex)
			{
				// Write errors are only logged, so a failed update never stops the caller.
				Trace.TraceWarning($"ConnectionFactory::UpdateFileCacheRecord() : Cannot write up file {cacheFile} : " + ex.ToString());
			}
		}
		#endregion
    }
}
