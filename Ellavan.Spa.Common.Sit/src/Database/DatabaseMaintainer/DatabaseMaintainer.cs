/*
 * Runs a maintenance action for a (key, dbKey) pair only when the last recorded run is missing or
 * older than the connection period, then records the current UTC time in the injected storage. The
 * lookup, the action and the write all happen under one lock from the lock policy, so callers
 * sharing that policy cannot run the same maintenance twice at once.
 */
using System;

using Common.Logging;

using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer
{
    class DatabaseMaintainer : IDatabaseMaintainer
    {
        #region "Fields"

        #region "Logger"
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();
        #endregion

        private IDatabaseMaintainerStorage storage;

        private ILockPolicy lockPolicy;

        #endregion

        public DatabaseMaintainer(IDatabaseMaintainerStorage storage, ILockPolicy lockPolicy)
        {
            this.storage = Throw.IfNullElseReturn(storage);
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy);
        }

        public bool ExecuteIfTimeExceed(string key, DbKey dbKey, TimeSpan connectionPeriod, Action action)
        {
            bool result;
            
            using (new AutoLock(lockPolicy))
            {
                DateTime lastConnectionTime;
                if (storage.TryGet(key, dbKey, out lastConnectionTime))
                {
                    // The comparison is strict. If the last run was at 10:00 with a period of 1h,
                    // a call at 11:30 runs the action, because 11:00 < 11:30, but a call at
                    // exactly 11:00 does not.
                    if (lastConnectionTime.Add(connectionPeriod) < DateTime.UtcNow)
                    {
                        logger.Debug("Executing " + key + ": connection period exceeded");
                        action.Invoke();
                        // The time is stored after the action, so the period counts from
                        // completion. If the action throws, nothing is stored and the next call
                        // tries again.
                        storage.Put(key, dbKey, DateTime.UtcNow);
                        result = true;
                    }
                    else
                    {
                        logger.Debug("No need " + key + " connected earlier " + lastConnectionTime.ToString("dd/MM/yyyy HH:mm:ss") + "; Connection period:" + connectionPeriod.ToString());
                        result = false;
                    }
                }
                else
                {
                    logger.Debug("Executing " + key + " never upgraded before");
                    action.Invoke();
                    storage.Put(key, dbKey, DateTime.UtcNow);
                    result = true;
                }
            }

            return result;
        }
    }
}
