/*
 * Forwards every facade, uploader and task-manager call to the wrapped target inside an AutoLock
 * on the supplied lock policy, so calls sharing that policy run one at a time. Members missing
 * from IDatabaseFacade are reached by casting target to IHistoricalSessionsUploader or
 * IAicSessionsUploader, so a target lacking those interfaces fails with InvalidCastException on
 * first use. Results are captured inside the lock and returned after it is released.
 */
using Ellavan.Spa.Common.Sit.UI;
using Ellavan.Spa.Common.Core.Tasks;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Database.Decorator
{
    /// <summary>
    /// Гарантирует, что к декорируемому объекту не будет параллельного доступа. 
    /// </summary>
    internal class DatabaseFacadeThreadSafeDecorator : IDatabaseFacade, IHistoricalSessionsUploader, IAicSessionsUploader, IBackgroundTaskManager
    {
        readonly ILockPolicy lockPolicy; // Блокировка для критических секций: запись, чтение.
        readonly IDatabaseFacade target;

        public DatabaseFacadeThreadSafeDecorator(IDatabaseFacade target, ILockPolicy lockPolicy)
        {
            this.target = Throw.IfNullElseReturn(target, "target");

            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
        }

        /// <summary>
        /// Subscription passes straight through without taking the lock, so handlers attach to
        /// target and are raised by it, not by this decorator.
        /// </summary>
        public event Action UpdateZeroSessionHandler
        {
            add
            {
                target.UpdateZeroSessionHandler += value;
            }
            remove
            {
                target.UpdateZeroSessionHandler -= value;
            }
        }

        public DateTime GetZeroSessionDateTime()
        {
            DateTime result = default(DateTime);
            // The using block releases the lock even when target throws.
            using (new AutoLock(lockPolicy))
            {
                result = ((IHistoricalSessionsUploader)target).GetZeroSessionDateTime();
            }

            return result;
        }

        public ZeroSessionUploadStatus GetZeroSessionStatus()
        {
            ZeroSessionUploadStatus result = default(ZeroSessionUploadStatus);
            using (new AutoLock(lockPolicy))
            {
                result = ((IHistoricalSessionsUploader)target).GetZeroSessionStatus();
            }

            return result;
        }

        public void UploadZeroSession()
        {
            using (new AutoLock(lockPolicy))
            {
                target.UploadZeroSession();
            }
        }

        public void UploadAicSession()
        {
            using (new AutoLock(lockPolicy))
            {
                ((IAicSessionsUploader)target).UploadAicSession();
            }
        }

        public void DeleteAicHosts(IEnumerable<string> aicHosts)
        {
            using (new AutoLock(lockPolicy))
            {
                ((IAicSessionsUploader)target).DeleteAicHosts(aicHosts);
            }
        }

        /// <summary>
        /// Only the call is guarded; enumerating the returned sequence happens after the lock is
        /// released.
        /// </summary>
        public IEnumerable<DateTime> GetExistingHistoricalSessions()
        {
            IEnumerable<DateTime> result = default(IEnumerable<DateTime>);
            using (new AutoLock(lockPolicy))
            {
                result = ((IHistoricalSessionsUploader)target).GetExistingHistoricalSessions();
            }

            return result;
        }

        /// <summary>
        /// The lock is held for the whole upload, so every other call waits until target returns;
        /// the token is only passed on, not checked here.
        /// </summary>
        public void UploadHistoricalSession(DateTime sessionStart, System.Threading.CancellationToken token, out bool isFinished)
        {
            using (new AutoLock(lockPolicy))
            {
                ((IHistoricalSessionsUploader)target).UploadHistoricalSession(sessionStart, token, out isFinished);
            }
        }

        public void DeleteHistoricalSession(DateTime sessionStart, System.Threading.CancellationToken token)
        {
            using (new AutoLock(lockPolicy))
            {
                ((IHistoricalSessionsUploader)target).DeleteHistoricalSession(sessionStart, token);
            }
        }

        public void Start()
        {
            using (new AutoLock(lockPolicy))
            {
                target.Start();
            }
        }

        /// <summary>
        /// The timeout goes only to target; waiting for the lock here is not bounded by it, so Stop
        /// first waits out any operation in progress.
        /// </summary>
        public void Stop(TimeSpan timeout)
        {
            using (new AutoLock(lockPolicy))
            {
                target.Stop(timeout);
            }
        }
    }
}
