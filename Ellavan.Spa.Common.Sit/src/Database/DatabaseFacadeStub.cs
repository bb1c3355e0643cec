using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common.Sit.Catalog;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.UI;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.Database
{
    class DatabaseFacadeStub : IDatabaseFacade, IHistoricalSessionsUploader, IAicSessionsUploader, IBackgroundTaskManager
    {
        #region "Fields"

        #region "Logger"
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Set only by UploadZeroSession and false until then, so status reads NotUploaded before
        /// the first upload.
        /// </summary>
        private bool zeroSessionExists;
        private DateTime zeroSessionTime;
        private List<DateTime> historicalSessions;
        private IProvider<ISession> currentSessionProvider;

        /// <summary>
        /// Backing delegate for UpdateZeroSessionHandler, changed only through the compare-and-swap
        /// loops below.
        /// </summary>
        private Action UpdateZeroSession;

        #endregion

        public event Action UpdateZeroSessionHandler
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from a snapshot and swap it in
                // only if the field still holds that snapshot. Otherwise retry with the value that
                // was found, so concurrent subscribers are not lost.
                Action tmp = UpdateZeroSession;
                Action localVal;
                do
                {
                    localVal = tmp;
                    Action updatedValue = (Action)Delegate.Combine(localVal, value);
                    tmp = Interlocked.CompareExchange(ref UpdateZeroSession, updatedValue, localVal);
                } while (tmp != localVal);
            }

            remove
            {
                Action tmp = UpdateZeroSession;
                Action localVal;
                do
                {
                    localVal = tmp;
                    // Delegate.Remove returns the snapshot unchanged when value is not subscribed,
                    // so the loop then ends after a single swap that changes nothing.
                    Action updatedValue = (Action)Delegate.Remove(localVal, value);
                    tmp = Interlocked.CompareExchange(ref UpdateZeroSession, updatedValue, localVal);
                } while (tmp != localVal);
            }
        }

        public DatabaseFacadeStub(IProvider<ISession> currentSessionProvider)
            : this()
        {
            this.currentSessionProvider = Throw.IfNullElseReturn(currentSessionProvider);
        }

        /// <summary>
        /// Chained from the public constructor so the history list exists before the provider is
        /// stored.
        /// </summary>
        private DatabaseFacadeStub()
        {
            historicalSessions = new List<DateTime>();
        }

        public ZeroSessionUploadStatus GetZeroSessionStatus()
        {
            logger.Info(String.Format("{0}. ZeroSessionExists = {1}", "DatabaseFacadeStub", zeroSessionExists));
            return zeroSessionExists ? ZeroSessionUploadStatus.Completed : ZeroSessionUploadStatus.NotUploaded;
        }

        public DateTime GetZeroSessionDateTime()
        {
            logger.Info(String.Format("{0}. ZeroSessionTime = {1}", "DatabaseFacadeStub", zeroSessionTime));
            return zeroSessionTime;
        }
        
        public void UploadAicSession()
        {
        }

        public void DeleteAicHosts(IEnumerable<string> hostNames)
        {
        }

        public void UploadZeroSession()
        {
            logger.Info("Stub. Uploading ZeroSession...");
            ISession session;
            Exception exception;
            // A session counts as the zero session only if the provider yields one without error
            // and it has at least one item. Otherwise the state is reset to an empty time and
            // false, so a failed upload clears an earlier success.
            if (currentSessionProvider.TryGet(out session, out exception) && session.Items.Count >= 1)
            {
                // Reads the provider again and takes the time of the first key its Items
                // collection enumerates.
                zeroSessionTime = currentSessionProvider.Get().Items.Keys.First().Time;
                zeroSessionExists = true;
            }
            else
            {
                zeroSessionTime = new DateTime();
                zeroSessionExists = false;
            }
        }

        public IEnumerable<DateTime> GetExistingHistoricalSessions()
        {
            logger.Info("Stub. Getting ExistingHistoricalSessions...\n" + new StringBuilder().AppendLines(historicalSessions, x => x.ToString()).ToString());
            // Without a zero session, this returns the live list itself, so later uploads and
            // deletes show through to callers that keep it.
            if (!zeroSessionExists)
            {
                return historicalSessions;
            }

            // For example, history [t1, t2] with a zero session at z yields t1, t2, z. The
            // sequence is lazy and reflects the list at the time it is enumerated.
            return historicalSessions.Concat(zeroSessionTime.ToEnumerable());
        }

        public void UploadHistoricalSession(DateTime dateTime, CancellationToken ct, out bool dump)
        {
            logger.Info(String.Format("{0}. Uploading historical session for {1}", "DatabaseFacadeStub", dateTime));
            // Duplicates are kept, and dump is always false.
            historicalSessions.Add(dateTime);
            dump = false;
        }

        public void DeleteHistoricalSession(DateTime dateTime, CancellationToken ct)
        {
            logger.Info(String.Format("{0}. Delete historical session for {1}", "DatabaseFacadeStub", dateTime));
            // List.Remove drops only the first equal time, and nothing happens if the time is
            // absent.
            historicalSessions.Remove(dateTime);
        }

        public void Start()
        {
            logger.Info("Stub DatabaseFacadeStub.Start");
        }

        public void Stop(TimeSpan timeSpan)
        {
            logger.Info("Stub DatabaseFacadeStub.Stop");
        }
    }
}
