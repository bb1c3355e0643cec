/*
 * Runs Exchange Online permission collection over mailboxes, mailbox folders and directory
 * objects, with all work sharing one caller-supplied PowerShell connection pool. Each public
 * Collect or Resolve method passes its input to RunProducerConsumerOperation, which cuts it into
 * portions. Each portion becomes one AsyncTaskRunner, built from a worker action made by the
 * PermissionCollectorWorkerCreator. The method then blocks until every runner has finished, and
 * failures are reported together at the end. The snapshot and settings go only into the worker
 * creator, which the collector disposes; the collector itself keeps no collected results.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.MailboxPermissions.Snapshot;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;

namespace Ellavan.O365.MailboxPermissions
{
    public class MailboxPermissionsCollector : IDisposable
    {
        private readonly IExchangeOnlineSnapshot snapshot;
        /// <summary>
        /// Shared by every runner this collector creates; it comes from the caller and is not
        /// disposed here.
        /// </summary>
        private readonly IPowershellConnectionPool pool;
        private readonly MailboxPermissionsCollectorSettings collectorSettings;
        /// <summary>
        /// Built once in the constructor and reused by every operation to produce the per-portion
        /// worker actions.
        /// </summary>
        private readonly PermissionCollectorWorkerCreator workerCreator;

        public MailboxPermissionsCollector(
            IExchangeOnlineSnapshot snapshot,
            IPowershellConnectionPool pool,
            MailboxPermissionsCollectorSettings collectorSettings)
        {
            this.snapshot = snapshot;
            this.pool = pool;
            this.collectorSettings = collectorSettings;

            this.workerCreator = new PermissionCollectorWorkerCreator(snapshot, collectorSettings);
        }

        /// <summary>
        /// Reduces each portion to the Sids of its send-on-behalf entries and runs the same SID
        /// worker used for the FullAccess and folder operations.
        /// </summary>
        public void CollectBehalfPermissions(IEnumerable<PSMailbox> psMailboxesEnumerable, int readingBufferSize, int batchSize)
        {
            Trace.TraceInformation($"Starting permissions collection: GrantSendOn behavior");

            RunProducerConsumerOperation(psMailboxesEnumerable.GetEnumerator(), mailboxesPortion => GrantSendOnWorker(mailboxesPortion, pool), batchSize, readingBufferSize);
        }

        /// <summary>
        /// The 1000 and 200 defaults exist only on the two Resolve overloads; every Collect
        /// operation needs caller-supplied sizes.
        /// </summary>
        public void ResolveUsersExternalObjectIds(IEnumerable<MsGraphDirectoryObject> externalObjectIds, int readingBufferSize = 1000, int batchSize = 200)
        {
            Trace.TraceInformation($"Starting permissions collection: collect users optimization for MailboxPermissions");

            RunProducerConsumerOperation(externalObjectIds.GetEnumerator(), usersPortion => UserExternalObjectIdWorker(usersPortion), batchSize, readingBufferSize);
        }

        /// <summary>
        /// Same pipeline for SecurityPrincipal input; the static type of the argument picks the
        /// overload.
        /// </summary>
        public void ResolveUsersExternalObjectIds(IEnumerable<SecurityPrincipal> externalObjectIds, int readingBufferSize = 1000, int batchSize = 200)
        {
            Trace.TraceInformation($"Starting permissions collection: collect users optimization for MailboxPermissions");

            RunProducerConsumerOperation(externalObjectIds.GetEnumerator(), usersPortion => UserExternalObjectIdWorker(usersPortion), batchSize, readingBufferSize);
        }

        public void CollectWellKnown()
        {
            Trace.TraceInformation($"Starting permissions collection: WellKnown identities preload");

            // Not split into portions: one worker runs in the background, and Wait blocks the
            // caller. The timeout restart and error aggregation of RunProducerConsumerOperation do
            // not apply here.
            ThreadPoolHelper.RunInBackground(pool, workerCreator.CollectWellKnown, 3).Wait();
        }


        /// <summary>
        /// sendAsCollected is passed unchanged to the SendAs worker of every portion.
        /// </summary>
        public void CollectSendAsPermissions(IEnumerable<PSMailbox> psMailboxesEnumerable, int readingBufferSize, int batchSize, bool sendAsCollected)
        {
            Trace.TraceInformation($"Starting permissions collection: SendAs behavior");

            RunProducerConsumerOperation(psMailboxesEnumerable.GetEnumerator(), mailboxesPortion => SendAs(mailboxesPortion, pool, sendAsCollected), batchSize, readingBufferSize);
        }

        public void CollectSecurityDescriptorPermissions(IEnumerable<PSMailbox> psMailboxesEnumerable, int readingBufferSize, int batchSize)
        {
            Trace.TraceInformation($"Starting permissions collection: FullAccess behavior");

            RunProducerConsumerOperation(psMailboxesEnumerable.GetEnumerator(), mailboxesPortion => SecurityDescriptorWorker(mailboxesPortion, pool), batchSize, readingBufferSize);
        }

        public void CollectFoldersPermissions(IEnumerable<MailboxFolder> mailboxFolderEnumerable, int readingBufferSize, int batchSize)
        {
            Trace.TraceInformation($"Starting permissions collection: folders permissions");

            RunProducerConsumerOperation(mailboxFolderEnumerable.GetEnumerator(), mailboxFolderPortion => FolderSecurityDescriptorWorker(mailboxFolderPortion, pool), batchSize, readingBufferSize);
        }

        /// <summary>
        /// Works in three phases: it builds one runner per portion, starts them all, and then waits
        /// for them. Restartable timeouts, a fatal pool error and ordinary failures are each
        /// handled differently.
        /// </summary>
        private static void RunProducerConsumerOperation<T>(IEnumerator<T> enumerator, Func<IEnumerable<T>, AsyncTaskRunner> getTask, int batchSize, int readingBufferSize)
        {
            // parallel acceptor may not consume all tasks before they are disposed and thus not start them and block the main thread, the best place to restart is here
            var actionsQueue = new List<AsyncTaskRunner>();
            // The callback only creates a runner and queues it; nothing runs until the whole
            // enumerator has been read.
            ProducerConsumerEnumerable.Run(enumerator, portion => actionsQueue.Add(getTask(portion)), batchSize, readingBufferSize);

            actionsQueue.ForEach(it => it.Start());

            var exceptions = new List<Exception>();

            // Waits from the tail. With runners A, B and C queued, C is waited and removed first,
            // then B, then A. A runner leaves the queue only on success or on a non-timeout
            // failure.
            while (actionsQueue.Count > 0)
            {
                var lastAction = actionsQueue.Last();
                try
                {
                    lastAction.Wait();
                    actionsQueue.RemoveAt(actionsQueue.Count - 1);
                }
                catch (PowershellConnectionNotAvailableException)
                {
                    // Leaves at once: runners still queued are neither waited for nor reported,
                    // and any exceptions collected so far are dropped.
                    throw;
                }
                catch (TimeoutException)
                {
                    // The runner stays at the tail, so the next pass waits on it again. A runner
                    // that keeps timing out keeps the loop going.
                    lastAction.Start();
                    //lastAction.Start() is dissasociated with W.Task ending in AsyncRunner.thread() so, we dedided to start it again till it finishes for real
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                    actionsQueue.RemoveAt(actionsQueue.Count - 1);
                    // the exception caused by the data processing logic, we need to process the rest of the tasks before we report pop the exception
                }
            }

            if (CollectionChecks.HasItems(exceptions))
            {
                // Raised only after every runner has left the queue. This is the project's own
                // AggregateException type, not System.AggregateException.
                throw new Ellavan.Common.Services.AggregateException(exceptions);
            }
        }

        private AsyncTaskRunner GrantSendOnWorker(IEnumerable<PSMailbox> mailboxesPortion, IPowershellConnectionPool pool)
        {
            return TaskCollectSidFROMMailboxDescriptors(from p in workerCreator.GetSendOnBehalf(mailboxesPortion) select p.Sid, pool);
        }

        private AsyncTaskRunner SendAs(IEnumerable<PSMailbox> mailboxesPortion, IPowershellConnectionPool pool, bool sendAsCollected)
        {
            // ToList enumerates the portion's SendAs principals now, when the runner is built, not
            // later when the worker runs.
            var mailboxesSendAs = PermissionPrincipalsBatchCreator.GetSendAs(mailboxesPortion).ToList();
            var workerAction = workerCreator.CreateSendAsWorker(mailboxesSendAs, sendAsCollected);
            return ThreadPoolHelper.CreateTaskRunner(pool, workerAction, 3);
        }

        private AsyncTaskRunner SecurityDescriptorWorker(IEnumerable<PSMailbox> mailboxesPortion, IPowershellConnectionPool pool)
        {
            return TaskCollectSidFROMMailboxDescriptors(workerCreator.GetSidsFormMbxSecurityDescriptors(mailboxesPortion), pool);
        }

        private AsyncTaskRunner FolderSecurityDescriptorWorker(IEnumerable<MailboxFolder> folders, IPowershellConnectionPool pool)
        {
            return TaskCollectSidFROMMailboxDescriptors(workerCreator.GetSidsFormFolderSecurityDescriptors(folders), pool);
        }

        /// <summary>
        /// Shared by the behalf, FullAccess and folder operations: they differ only in how they
        /// obtain the SIDs.
        /// </summary>
        private AsyncTaskRunner TaskCollectSidFROMMailboxDescriptors(IEnumerable<SecurityIdentifier> sids, IPowershellConnectionPool pool)
        {
            return ThreadPoolHelper.CreateTaskRunner(pool, workerCreator.CreateSidWorker(sids), 3);
        }

        public void Dispose()
        {
            // Only the worker creator is released; the pool and snapshot belong to the caller.
            workerCreator?.Dispose();
        }

        private AsyncTaskRunner UserExternalObjectIdWorker(IEnumerable<MsGraphDirectoryObject> externalObjectIds)
        {
            // One runner per portion of directory objects, on this collector's pool.
            return ThreadPoolHelper.CreateTaskRunner(this.pool, this.workerCreator.UsersExternalObjectIdWorker(externalObjectIds), 3);
        }

        private AsyncTaskRunner UserExternalObjectIdWorker(IEnumerable<SecurityPrincipal> externalObjectIds)
        {
            // Same as the overload above, for SecurityPrincipal portions.
            return ThreadPoolHelper.CreateTaskRunner(this.pool, this.workerCreator.UsersExternalObjectIdWorker(externalObjectIds), 3);
        }
    }
}
