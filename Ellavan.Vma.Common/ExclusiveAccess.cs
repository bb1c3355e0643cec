// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): a
// machine-wide named lock held until Dispose (054's SingleInstance underneath).
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Vma.Common
{
    public class ExclusiveAccess : IDisposable
    {
        private SingleInstance _mutex;
        private readonly CancellationToken _cancellationToken;

        /// <summary>A lock named by the text given; taken at once (waiting) when doLock is set.</summary>
        public ExclusiveAccess(string name, CancellationToken cancellationToken, bool doLock)
            : this(new SingleInstance(name), cancellationToken)
        {
            if (doLock)
                Lock();
        }

        /// <summary>A lock on the instance given, not yet taken.</summary>
        public ExclusiveAccess(SingleInstance instance, CancellationToken cancellationToken)
        {
            _mutex = instance ?? throw new ArgumentNullException(nameof(instance));
            _cancellationToken = cancellationToken;
        }

        /// <summary>Waits in one-second steps until the lock is taken; cancellation throws.</summary>
        public void Lock()
        {
            do
            {
                _cancellationToken.ThrowIfCancellationRequested();
            }
            while (!_mutex.TryMakeSingleInstance(TimeSpan.FromSeconds(1)));
            Trace.TraceInformation("Got lock for " + _mutex.InstanceId);
        }

        /// <summary>Takes the lock without waiting; false when another holder has it.</summary>
        public bool TryLock()
        {
            return _mutex.TryMakeSingleInstance(TimeSpan.Zero);
        }

        public void Dispose()
        {
            _mutex?.Dispose();
            _mutex = null;
        }
    }
}
