using System;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;

namespace Ellavan.Common.Sit.Status.Calculator.Decorator

{
    /// <summary>
    /// Decorator for <see cref="IStatusCalculator"/> instance which is added extra cancellation possibility
    /// </summary>
    public class StatusCalculatorWaitHandleDecorator : IStatusCalculator
    {
        private readonly IStatusCalculator _target;

        private readonly WaitHandle _waitHandle;

        /// <summary>
        /// Passed to WaitAny; a negative value other than -1 ms makes WaitAny throw.
        /// </summary>
        private readonly TimeSpan _waitTimeout;

        private readonly ICancellationToken _cancellationToken;

        private bool _waitNeedPerform;

        /// <summary>
        /// Initializes new instance of `StatusCalculatorWaitHandleDecorator` class
        /// </summary>
        /// <param name="target">Target `IStatusCalculator` instance</param>
        /// <param name="waitHandle">Wait handle</param>
        /// <param name="waitTimeout">Wait timeout</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public StatusCalculatorWaitHandleDecorator(IStatusCalculator target, WaitHandle waitHandle, TimeSpan waitTimeout, ICancellationToken cancellationToken)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (waitHandle == null)
            {
                throw new ArgumentNullException("waitHandle");
            }

            if (cancellationToken == null)
            {
                throw new ArgumentNullException("cancellationToken");
            }

            _target = target;
            _waitHandle = waitHandle;
            _waitTimeout = waitTimeout;
            _cancellationToken = cancellationToken;

            // False means the one-time wait is still pending.
            _waitNeedPerform = false;
        }

        /// <summary>
        /// Calculate current status
        /// </summary>
        /// <returns><see cref="StatusState"/> instance</returns>
        public StatusState CalculateCurrentStatus()
        {
            this.WaitIfNeeded();

            return _target.CalculateCurrentStatus();
        }

        /// <summary>
        /// Wait processing
        /// </summary>
        private void WaitIfNeeded()
        {
            if (!_waitNeedPerform)
            {
                // WaitAny returns the lowest index among signalled handles, so if both are set at
                // once the signal wins and no cancellation is raised. Index 1 means only the
                // cancellation handle fired. A timeout returns WaitHandle.WaitTimeout and simply
                // falls through.
                if (WaitHandle.WaitAny(new[] { _waitHandle, _cancellationToken.WaitHandle }, _waitTimeout) == 1)
                {
                    // If this throws, the flag below stays false, so the next call waits again.
                    _cancellationToken.ThrowIfCancellationRequested();
                }

                // Set after a signal or a timeout alike, so every later call goes straight to the
                // target.
                _waitNeedPerform = true;
            }
        }
    }
}
