/*
 * Maps account user names to tenant names through a tenant_accounts.xml file shared across
 * processes and guarded by a global named mutex derived from the file path. GetTenantName only
 * reads: it returns null when the file or the account is missing. ResolveTenantName creates the
 * file if needed. It adds a missing account, or with resetCache replaces the account's entry,
 * using a caller-supplied scope name, and then saves the whole map. Each call reloads the file
 * while holding the mutex, so the dictionary is rebuilt every time rather than reused between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.ExchangeAuditServices.Validation
{
    public class AccountTenantResolver
    {
        private readonly string _tenantAccountMapPath;
        private Dictionary<string, string> _accountTenantsMap;
        private readonly Mutex _guard;
        public AccountTenantResolver(string tenantAccountMapFileDirectory)
        {
            _tenantAccountMapPath = Path.Combine(tenantAccountMapFileDirectory, "tenant_accounts.xml");
            // Backslashes are stripped because Windows treats a backslash in a named mutex name as
            // a namespace separator. The name depends only on the path, so every process using the
            // same directory opens the same mutex.
            var guardName  = SynchronizationHelper.CreateGlobalWaitHandleName(_tenantAccountMapPath.Replace("\\", string.Empty));
            _guard = SynchronizationHelper.CreateAllowEveryoneMutex(guardName);
        }

        public string GetTenantName(AccountInfo accountInfo)
        {
            Trace.TraceInformation("Trying to resolve tenant name");
            if (!File.Exists(_tenantAccountMapPath))
            {
                Trace.TraceError("Tenant account file " + _tenantAccountMapPath + " not found");
                return null;
            }
            // The mutex is held across the load and the lookup so this call does not read the file
            // while ResolveTenantName is rewriting it.
            SynchronizationHelper.WaitOneAbandonSafe(_guard);
            try
            {
                var configStore = new SettingsFileBackupStorage<List<TenantAccountItem>>();
                List<TenantAccountItem> accountTenants;

                // A failed load is treated as an empty map.
                if (!configStore.TryLoad(_tenantAccountMapPath, out accountTenants))
                {
                    accountTenants = new List<TenantAccountItem>();
                }

                // ToDictionary throws if the file lists the same account name twice.
                _accountTenantsMap = accountTenants.ToDictionary(x => x.AccountName, x => x.TenantName);

                // The lookup is case-sensitive because the dictionary uses the default string
                // comparer.
                return _accountTenantsMap.ContainsKey(accountInfo.UserName) ? _accountTenantsMap[accountInfo.UserName] : null;
            }
            finally
            {
                // Releasing in finally means a failed load or lookup does not leave other
                // processes waiting on the mutex.
                _guard.ReleaseMutex();
                Trace.TraceInformation("Tenant name resolve completed");
            }
            
        }

        public void ResolveTenantName(AccountInfo accountInfo, Func<string> scopeNameGetter, bool resetCache)
        {
            Trace.TraceInformation("Trying to resolve tenant name");
            if (!File.Exists(_tenantAccountMapPath))
            {
                // An empty file is created so the path exists. If the load below fails, it falls
                // back to an empty list.
                using (var fs = File.Create(_tenantAccountMapPath))
                {
                    fs.Close();
                }
            }

            SynchronizationHelper.WaitOneAbandonSafe(_guard);
            try
            {
                var configStore = new SettingsFileBackupStorage<List<TenantAccountItem>>();

                List<TenantAccountItem> accountTenants;

                if (!configStore.TryLoad(_tenantAccountMapPath, out accountTenants))
                {
                    accountTenants = new List<TenantAccountItem>();
                }

                _accountTenantsMap = accountTenants.ToDictionary(x => x.AccountName, x => x.TenantName);

                if (!_accountTenantsMap.ContainsKey(accountInfo.UserName))
                {
                    // The getter runs only when a value is needed, and while the mutex is held, so
                    // a slow getter holds up other processes.
                    var scopeName = scopeNameGetter();
                    Trace.TraceInformation("Trying to update the dictionary. Key: " + accountInfo.UserName + ", Value: '" + scopeName + "' (new entry)");
                    _accountTenantsMap.Add(accountInfo.UserName, scopeName);
                }
                else if (resetCache)
                {
                    var scopeName = scopeNameGetter();
                    Trace.TraceInformation("Trying to update the dictionary. Key: " + accountInfo.UserName + ", Value: '" + scopeName + "' (replaced entry)");
                    _accountTenantsMap[accountInfo.UserName] = scopeName;
                }

                // The full list is rewritten on every call, even when no entry changed.
                configStore.Save(_tenantAccountMapPath, _accountTenantsMap.Select(x => new TenantAccountItem(x.Key, x.Value)).ToList());
            }
            finally
            {
                _guard.ReleaseMutex();
            }
            Trace.TraceInformation("Tenant name resolve completed");
        }
    }
}
