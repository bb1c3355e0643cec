/*
 * Maps the scope account's user name to a tenant name and keeps the map in
 * AzureAdAccountTenant.xml in the given directory. ResolveTenantName takes the tenant from an
 * authenticated client and upserts it into the file. GetTenantName only reads the file, so it
 * returns null until a resolve has stored an entry for that account. Certificate-based scopes skip
 * the file and derive the tenant from the scope name. File access is guarded by a global mutex
 * named from the file path, held across the whole read or read-modify-write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MsGraph;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.AzureAdHelper
{
    public class AccountTenantResolver
    {
        public const string TenantMetadataFileName = "AzureAdAccountTenant.xml";
        private readonly string tenantAccountMapFilePath;
        private Dictionary<string, string> name_tenant_dict;
        private readonly System.Threading.Mutex fileMutex;
        private readonly ScopeCommonSettings scopeSettings;
        public AccountTenantResolver(ScopeCommonSettings scopeSettings, string tenantAccountMapFileDirectory)
        {
            tenantAccountMapFilePath = Path.Combine(tenantAccountMapFileDirectory, TenantMetadataFileName);
            // The volume separator is removed before building the handle name. For example,
            // "C:\x\AzureAdAccountTenant.xml" becomes "C\x\AzureAdAccountTenant.xml".
            var fileMutexName = SynchronizationHelper.CreateGlobalWaitHandleName(tenantAccountMapFilePath.Replace(Path.VolumeSeparatorChar.ToString(), string.Empty));
            fileMutex = SynchronizationHelper.CreateAllowEveryoneMutex(fileMutexName);
            this.scopeSettings = scopeSettings;
        }

        public string GetTenantName()
        {
            if (scopeSettings.CredentialsType == CredentialsType.CertificateBased)
            {
                return CreateTenantNameFromScopeName(scopeSettings.Name);
            }

            // With no file, nothing has been resolved yet. The method logs an error and returns
            // null without taking the mutex.
            if (!File.Exists(tenantAccountMapFilePath))
            {
                System.Diagnostics.Trace.TraceError("Tenant Name Metadata File: " + tenantAccountMapFilePath + " not exists. Could not find tenant name for account.");
                return null;
            }
            SynchronizationHelper.WaitOneAbandonSafe(fileMutex);
            try
            {
                using (var tenantAccountXmlStorage = new SerializableObjectStorage<List<TenantAccountItem>>(tenantAccountMapFilePath,
                    new XmlObjectSerializer<List<TenantAccountItem>>()))
                {
                    // The dictionary is rebuilt from the file on every call. Duplicate account
                    // names in the file make ToDictionary throw, and the finally block still
                    // releases the mutex. An unknown user name returns null.
                    name_tenant_dict = tenantAccountXmlStorage.Read().ToDictionary(e => e.AccountName, e => e.TenantName);
                    return name_tenant_dict.ContainsKey(scopeSettings.AccountInfo.UserName) ? name_tenant_dict[scopeSettings.AccountInfo.UserName] : null;
                }
            }
            finally
            {
                fileMutex.ReleaseMutex();
            }
        }

        public string ResolveTenantName(IAuthenticatedClient authenticatedClient)
        {
            if (scopeSettings.CredentialsType == CredentialsType.CertificateBased)
            {
                return CreateTenantNameFromScopeName(scopeSettings.Name);
            }

            var targetTenantName = authenticatedClient.TenantName;
            System.Diagnostics.Trace.TraceInformation("Resolved: [" + scopeSettings.AccountInfo.UserName + "] -> [" + targetTenantName + "]");
            // An empty file is created before the mutex is taken, so the storage below has a file
            // to open.
            if (!File.Exists(tenantAccountMapFilePath))
            {
                using (var f = File.Create(tenantAccountMapFilePath))
                {
                    f.Close();
                }
            }
            SynchronizationHelper.WaitOneAbandonSafe(fileMutex);
            try
            {
                using (var tenantAccountXmlStorage = new SerializableObjectStorage<List<TenantAccountItem>>(tenantAccountMapFilePath,
                    new XmlObjectSerializer<List<TenantAccountItem>>()))
                {
                    name_tenant_dict = tenantAccountXmlStorage.Read().ToDictionary(e => e.AccountName, e => e.TenantName);
                    // This is an upsert: a new account is added, and an existing one is
                    // overwritten with the tenant reported by the current client.
                    if (!name_tenant_dict.ContainsKey(scopeSettings.AccountInfo.UserName))
                        name_tenant_dict.Add(scopeSettings.AccountInfo.UserName, targetTenantName);
                    else
                        name_tenant_dict[scopeSettings.AccountInfo.UserName] = targetTenantName;

                    // The whole map is written back, not only the changed entry.
                    tenantAccountXmlStorage.Write(name_tenant_dict.Select(kvp => new TenantAccountItem(kvp.Key, kvp.Value)).ToList());
                }
            }
            finally
            {
                fileMutex.ReleaseMutex();
            }

            return targetTenantName;
        }

        /// <summary>
        /// A scope name containing '@' is treated as a user name, and the tenant is extracted from
        /// it through TenantUtils. Any other scope name is returned unchanged as the tenant name.
        /// </summary>
        private string CreateTenantNameFromScopeName(string scopeName)
        {
            System.Diagnostics.Trace.TraceInformation("Tenant name generation for certificate-based scope:");
            if (scopeName.Contains("@"))
            {
                System.Diagnostics.Trace.TraceWarning("Scope name contains [@] symbol for certificate-based scope.");
                return TenantUtils.ExctractTenantFromUserName(scopeSettings.Name);
            }

            return scopeName;
        }
    }
}
