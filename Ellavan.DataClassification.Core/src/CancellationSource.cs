using System;
using System.Threading;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// A resettable cancellation flag shared by the readers and writers of one scan.
    /// </summary>
    public class CancellationSource : ICancellationSource
    {
        private int _cancelled;

        public bool IsCancellationRequested => Volatile.Read(ref _cancelled) != 0;

        public void Cancel() => Interlocked.Exchange(ref _cancelled, 1);

        public void Reset() => Interlocked.Exchange(ref _cancelled, 0);

        /// <summary>
        /// Ends the current work with an OperationCanceledException once cancellation was requested.
        /// </summary>
        public static void CheckCancellationRequest(ICancellationSource cancellationSource)
        {
            if (cancellationSource != null && cancellationSource.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
