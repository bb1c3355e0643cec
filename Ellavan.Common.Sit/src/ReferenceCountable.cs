/*
 * Base class for objects that count references and call HandleRelease when the count drops to
 * zero. The counter is changed with Interlocked, so concurrent add and release calls lose no
 * updates.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Sit
{
    public abstract class ReferenceCountable
    {
        #region Private Members
        int _referenceCounter;

        bool _isCountHandled;
        #endregion

        #region Abstract Members

        protected abstract void HandleRelease();

        #endregion

        public void AddReference()
        {
            CheckReferenceOperatonValidity();
            Interlocked.Increment(ref _referenceCounter);
        }

        public void ReleaseReference()
        {
            CheckReferenceOperatonValidity();
            // Example: starting at 0, two AddReference calls give 2. The first release gives 1,
            // and the second gives 0 and runs HandleRelease.
            if (Interlocked.Decrement(ref _referenceCounter) == 0)
                HandleRelease();
        }

        private void CheckReferenceOperatonValidity()
        {
            if (_isCountHandled) throw new InvalidOperationException(ExceptionStrings.Reference_countable_was_released);
        }
    }
}
