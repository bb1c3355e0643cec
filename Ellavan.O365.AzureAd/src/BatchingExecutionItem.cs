/*
 * Pairs one queued request with the callback that gets its result or an exception, and stamps the
 * UTC creation time when the item is built.
 */
using System;

namespace Ellavan.O365.AzureAd
{
    public class BatchingExecutionItem<TRequest, TResult>
    {
        private TRequest _request;
        private Action<TResult, Exception> _callback;
        /// <summary>
        /// Set once in the constructor; BatchingPolicy compares it with the current UTC time to
        /// judge how long the head item has waited.
        /// </summary>
        private DateTime _creationTime;

        public BatchingExecutionItem(TRequest request, Action<TResult, Exception> callback)
        {
            SetRequest(request);
            SetCallback(callback);
            SetCreationTime(DateTime.UtcNow);
        }

        public TRequest Request
        {
            get { return this._request; }
        }

        private void SetRequest(TRequest value)
        {
            this._request = value;
        }

        public Action<TResult, Exception> Callback
        {
            get { return this._callback; }
        }

        private void SetCallback(Action<TResult, Exception> value)
        {
            this._callback = value;
        }

        public DateTime CreationTime
        {
            get { return this._creationTime; }
        }

        private void SetCreationTime(DateTime value)
        {
            this._creationTime = value;
        }
    }
}
