/*
 * Signals liveness to another process through a named event in the Global namespace: the
 * constructor opens the event and each SignalAlive sets it.
 */
#region Usings

using System.Threading;

#endregion

namespace Ellavan.Common.Services.Threading
{
    public class EventHandleWatchdogSignal : IWatchdogSignal
    {
        #region Constructors

        public EventHandleWatchdogSignal(string name)
        {
            Initialize(name);
        }

        #endregion

        #region Properties

        private EventWaitHandle m_waitHandle;

        #endregion

        #region Methods

        private void Initialize(string name)
        {
            if (m_waitHandle != null) return;

            // For name "Svc" this opens Global\Svc; OpenExisting throws
            // WaitHandleCannotBeOpenedException when no such event exists, so construction fails
            // unless another process created it first.
            m_waitHandle = EventWaitHandle.OpenExisting(string.Format("Global\\{0}", name));
        }

        #endregion

        #region IWatchdogSignal Members

        public void SignalAlive()
        {
            m_waitHandle.Set();
        }

        #endregion
    }
}
