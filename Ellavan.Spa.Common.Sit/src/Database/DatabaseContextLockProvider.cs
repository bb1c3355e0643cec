/*
 * Chooses the context lock policy for a database operation. It combines the lock status from the
 * common configuration with the status mapped for that operation and keeps the stronger of the
 * two. It then returns the policy registered for that result.
 */
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database
{
    class DatabaseContextLockProvider : IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation>
    {
        readonly IProvider<CommonConfiguration> _commonConfigProvider;
        readonly IDictionary<DbOperation, LockStatus> _databaseOperationToLockStatusMap;
        readonly IDictionary<LockStatus, IContextLockPolicy<DbKey>> _contextLockPolicies;

        public DatabaseContextLockProvider(
            IProvider<CommonConfiguration> commonConfigProvider,
            IDictionary<DbOperation, LockStatus> databaseOperationToLockStatusMap,
            IDictionary<LockStatus, IContextLockPolicy<DbKey>> contextLockPolicies)
        {
            this._commonConfigProvider = Throw.IfNullElseReturn(commonConfigProvider, "commonConfigProvider");
            this._databaseOperationToLockStatusMap = Throw.IfNullElseReturn(databaseOperationToLockStatusMap, "databaseOperationToLockStatusMap");
            this._contextLockPolicies = Throw.IfNullElseReturn(contextLockPolicies, "contextLockPolicies");
        }

        public IContextLockPolicy<DbKey> Create(DbOperation dbOperation)
        {
            // The dictionary indexer throws KeyNotFoundException when no policy is registered for
            // the chosen status, so the policy map needs an entry for each status this can return.
            return _contextLockPolicies[GetContextLockStatus(dbOperation)];
        }

        LockStatus GetContextLockStatus(DbOperation dbOperation)
        {
            var globalLockStatus = GetGlobalLockStatus();
            var operationLockStatus = GetDatabaseOperationLockStatus(dbOperation);

            // MutextLock ranks above MonitorLock, which ranks above NoLock. Example: global
            // MonitorLock with an operation mapped to MutextLock gives MutextLock; global NoLock
            // with an unmapped operation gives NoLock.
            if (globalLockStatus == LockStatus.MutextLock || operationLockStatus == LockStatus.MutextLock)
            {
                return LockStatus.MutextLock;
            }

            if (globalLockStatus == LockStatus.MonitorLock || operationLockStatus == LockStatus.MonitorLock)
            {
                return LockStatus.MonitorLock;
            }

            // Every other combination, including statuses other than these two, ends here as
            // NoLock.
            return LockStatus.NoLock;
        }

        LockStatus GetGlobalLockStatus()
        {
            // The provider is queried on each call rather than its result being stored here.
            return _commonConfigProvider.Get().DbUploaderLockStatus;
        }

        LockStatus GetDatabaseOperationLockStatus(DbOperation databaseOperation)
        {
            LockStatus result;

            // Operations missing from the map add no lock of their own.
            if (!_databaseOperationToLockStatusMap.TryGetValue(databaseOperation, out result))
            {
                result = LockStatus.NoLock;
            }

            return result;
        }
    }
}
