/*
 * Keeps a cancellation flag for an in-process source. Cancel sets the flag to true and
 * IsCancellationRequested reads it. Each read of Token builds a new CancellationToken from this
 * instance, so separate reads give separate token objects over the one source.
 */
#region Usings


#endregion

namespace Ellavan.Common.Services.Threading
{
    public partial class CancellationTokenSource : ICancellationTokenSource
    {
        private bool m_isCancellationRequested;

        #region Methods

        private void SetIsCancellationRequested(bool value)
        {
            m_isCancellationRequested = value;
        }

        #endregion

        #region Properties

        public bool IsCancellationRequested
        {
            get { return m_isCancellationRequested; }
        }

        #endregion

        #region ICancellationTokenSource Members

        public void Cancel()
        {
            SetIsCancellationRequested(true);
        }

        public ICancellationToken Token
        {
            get
            {
                return new CancellationToken(this);
            }
        }

        #endregion
    }
}
