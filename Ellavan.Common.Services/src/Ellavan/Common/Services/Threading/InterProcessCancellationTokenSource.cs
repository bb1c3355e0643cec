/*
 * Cancels across processes through a named event whose name is the given name plus ".ipcts".
 * Cancel sets the event, IsCancellationRequested polls it without waiting, and Dispose closes the
 * handle.
 */
#region Usings

using System;
using System.Threading;

#endregion

namespace Ellavan.Common.Services.Threading
{
    public partial class InterProcessCancellationTokenSource : ICancellationTokenSource, IDisposable
    {
        #region Constructors

        public InterProcessCancellationTokenSource(string eventName)
        {
            m_waitHandle = SynchronizationHelper.CreateEvent(eventName + ".ipcts", false, EventResetMode.AutoReset);
        }

        #endregion

        #region Methods

        #endregion

        #region Properties

        private readonly EventWaitHandle m_waitHandle;

        #endregion

        #region ICancellationTokenSource Members

        public void Cancel()
        {
            m_waitHandle.Set();
        }

        public bool IsCancellationRequested
        {
            // The event is created with EventResetMode.AutoReset, so a successful zero-timeout
            // wait also resets it: after one Cancel the first read returns true, and later reads
            // return false until Cancel runs again.
            get { return m_waitHandle.WaitOne(0); }
        }

        public ICancellationToken Token
        {
            get
            {
                return new CancellationToken(this);
            }
        }

        public void Dispose()
        {
            m_waitHandle.Close();
        }

        #endregion
    }
}
