/*
 * Serializes work for one instance and monitoring plan through a named lock held by
 * SingleInstance. The constructor builds the lock name and, unless doLock is false, blocks in Lock
 * until the lock is taken or the token is cancelled. TryLock makes a single attempt that does not
 * wait. Dispose releases the lock and can be called more than once.
 */
using System;
using System.Threading;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common
{
    public class ExclusiveAccess : IDisposable
    {
        private SingleInstance _mutex;
        private CancellationToken _cancellationToken;

        public ExclusiveAccess(string instanceId, string monitoringPlanId, CancellationToken cancellationToken, bool doLock = true)
        {
            _cancellationToken = cancellationToken;

            // Backslashes in the instance id are replaced because the Global\ prefix already uses
            // one as the namespace separator; for example instance HOST\SQL with plan p1 gives
            // Global\O365Teams-HOST-SQL-p1.
            _mutex = new SingleInstance($@"Global\O365Teams-{instanceId.Replace('\\', '-')}-{monitoringPlanId}");
            if (doLock)
                Lock();
        }

        public void Lock()
        {
            Logger.Debug("Waitting for lock on " + _mutex.InstanceId);
            do
            {
                // Cancellation is checked before each one-second attempt, so a cancelled token
                // raises OperationCanceledException instead of letting the loop wait forever.
                _cancellationToken.ThrowIfCancellationRequested();
            }
            while (!_mutex.TryMakeSingleInstance(TimeSpan.FromSeconds(1)));
            Logger.Debug("Got lock for " + _mutex.InstanceId);
            IsLocked = true;
        }

        private bool IsLocked;

        public bool TryLock()
        {
            Logger.Debug("Trying to get lock for " + _mutex.InstanceId);
            IsLocked = _mutex.TryMakeSingleInstance(TimeSpan.Zero);
            Logger.Debug($"TryLock: IsLocked = {IsLocked} for {_mutex.InstanceId}");
            return IsLocked;
        }

        public void Dispose()
        {
            if (_mutex != null)
            {
                Logger.Debug($"ExclusiveAccess.Dispose(): releasing lock. IsLocked is {IsLocked} for {_mutex.InstanceId}");
                _mutex.Dispose();
            }

            _mutex = null;
        }
    }
}
