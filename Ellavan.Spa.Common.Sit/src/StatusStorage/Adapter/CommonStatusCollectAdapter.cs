/*
 * Forwards collect status messages to an IItemStatus while enforcing a single pass: one
 * NotifyCollectionStarted, then any number of error, failed and warning additions, then one
 * NotifyCollectFinished. Calls made out of that order throw InvalidOperationException. The adapter
 * records whether this pass added any error (including failed) or any warning. On finish it tells
 * the adaptee to clear the kinds that were not added, so messages the adaptee already held are
 * dropped when this pass reported none of that kind.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Adapter
{
    internal class CommonStatusCollectAdapter : ICollectStatus
    {
        // Fields
        ////
        private readonly IItemStatus _adaptee;

        // a Error could be added to status
        private bool _isCollectErrorSet;

        // there is at least one warning ot status  
        ////
        private bool _isCollectWarningSet;

        // collection has been started
        private bool _isCollectionStarted;

        // CollectFinished had been notified
        ////
        private bool _isCollectFinishedNotified;

        public CommonStatusCollectAdapter(IItemStatus adaptee)
        {
            _adaptee = Throw.IfNullElseReturn(adaptee, "adaptee");
        }

        private static readonly string _logContext = "StatusStorage.Adapter";

        public static string Context
        {
            get { return _logContext; }
        }

        public void NotifyCollectionStarted()
        {
            // A second start throws even after the pass has finished, so one adapter instance
            // serves exactly one collection pass.
            AssertCollectionNotStarted();
            NotifyCollectionStartedCore();
        }

        public void NotifyCollectFinished()
        {
            AssertCollectionInProgress();

            // Clearing must happen before AddCollectFinished, so the finished notice is recorded
            // against the cleaned message area.
            ClearMessageOnSuccess();
            NotifyCollectFinishedToAdaptee();
        }

        public void AddCollectError(string error)
        {
            AssertCollectionInProgress();

            _adaptee.AddCollectError(error);

            NotifyErrorAdded();
        }

        public void AddCollectFailed(string failed)
        {
            AssertCollectionInProgress();

            _adaptee.AddCollectFailed(failed);

            // A failed message counts as an error here, so it also keeps the adaptee's errors from
            // being cleared at finish.
            NotifyErrorAdded();
        }

        public void AddCollectWarning(string warning)
        {
            AssertCollectionInProgress();

            _adaptee.AddCollectWarning(warning);

            NotifyWarningAdded();
        }

        /// <summary>
        /// Answered by the adaptee, not the local finished flag, so it works before start and
        /// reflects state set outside this adapter.
        /// </summary>
        public bool IsCollectFinished()
        {
            return _adaptee.IsCollectFinished();
        }

        #region Notify Status Adapter

        private void NotifyCollectionStartedCore()
        {
            _isCollectionStarted = true;
        }

        private void NotifyErrorAdded()
        {
            _isCollectErrorSet = true;
        }

        private void NotifyWarningAdded()
        {
            _isCollectWarningSet = true;
        }

        private void ClearMessageOnSuccess()
        {
            //  message area will be cleared on success
            if (!_isCollectErrorSet)
            {
                _adaptee.ClearCollectErrors();
            }
            if (!_isCollectWarningSet)
            {
                _adaptee.ClearCollectWarnings();
            }
        }

        private void NotifyCollectFinishedToAdaptee()
        {
            _isCollectFinishedNotified = true;
            _adaptee.AddCollectFinished();
        }

        private void AssertCollectionNotStarted()
        {
            if (_isCollectionStarted)
            {
                throw new System.InvalidOperationException("Collection is already started.");
            }
        }

        /// <summary>
        /// Accepts calls only between start and finish.
        /// </summary>
        private void AssertCollectionInProgress()
        {
            if (!_isCollectionStarted)
            {
                throw new System.InvalidOperationException("CollectFinished is not notified yet.");
            }

            if (_isCollectFinishedNotified)
            {
                throw new System.InvalidOperationException("CollectFinished is notified yet.");
            }
        }

        #endregion  
    }
}
