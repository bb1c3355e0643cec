/*
 * Chooses a lock policy for a database operation by combining a global lock status from a
 * configuration provider with a per-operation status, keeping whichever is stricter. It then looks
 * up the policy registered for that status. The provider is asked on every Create call.
 */
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Database
{
    public class DatabaseContextLockProvider : ICreationPolicy<DbOperation, ILockPolicy<DbKey>>
    {
        private readonly IProvider<LockStatus> commonConfigurationProvider;
        private readonly IDictionary<DbOperation, LockStatus> operationToLockStatusMap;
        private readonly IDictionary<LockStatus, ILockPolicy<DbKey>> contextToLockPolicyMap;

        public DatabaseContextLockProvider(IProvider<LockStatus> commonConfigurationProvider, 
            IDictionary<DbOperation, LockStatus> operationToLockStatusMap, 
            IDictionary<LockStatus, ILockPolicy<DbKey>> contextToLockPolicyMap)
        {
            // All three dependencies are rejected when null, so later calls need no checks.
            this.commonConfigurationProvider = Throw.IfNullElseReturn(commonConfigurationProvider, Resources.DatabaseContextLockProvider_DatabaseContextLockProvider_CommonConfigurationProvider);
            this.operationToLockStatusMap = Throw.IfNullElseReturn(operationToLockStatusMap, Resources.DatabaseContextLockProvider_DatabaseContextLockProvider_OperationToLockStatusMap);
            this.contextToLockPolicyMap = Throw.IfNullElseReturn(contextToLockPolicyMap, Resources.DatabaseContextLockProvider_DatabaseContextLockProvider_ContextToLockPolicyMap);
        }

        public ILockPolicy<DbKey> Create(DbOperation dbOperation)
        {
            // The indexer throws when the policy map has no entry for the combined status, so it
            // must hold every status that can result.
            return contextToLockPolicyMap[ResolveLockStatus(dbOperation)];
        }

        private LockStatus ResolveLockStatus(DbOperation operation)
        {
            var globalLockStatus = GetGlobalLockStatus();
            var localLockStatus = GetLocalLockStatus(operation);

            // The stricter side wins: global MonitorLock with local MutextLock gives MutextLock,
            // and global NoLock with local MonitorLock gives MonitorLock.
            if (globalLockStatus == LockStatus.MutextLock || localLockStatus == LockStatus.MutextLock)
            {
                return LockStatus.MutextLock;
            }

            if (globalLockStatus == LockStatus.MonitorLock || localLockStatus == LockStatus.MonitorLock)
            {
                return LockStatus.MonitorLock;
            }

            return LockStatus.NoLock;
        }

        private LockStatus GetGlobalLockStatus()
        {
            return this.commonConfigurationProvider.Get();
        }

        private LockStatus GetLocalLockStatus(DbOperation operation)
        {
            // An operation absent from the map defaults to NoLock, so the global status alone
            // decides.
            if (!operationToLockStatusMap.TryGetValue(operation, out LockStatus value))
            {
                value = LockStatus.NoLock;
            }

            return value;
        }
    }
}
