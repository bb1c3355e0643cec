/*
 * Gives processes one-at-a-time access to a file pocket of AD change elements through a global
 * named mutex whose name is a SHA-1 hash of the directory name. Read and Write take the mutex on
 * first use and keep holding it, and the pocket reader and writer are created lazily from the
 * factory. Commit and Dispose follow the same path: if the mutex is held and nothing has been
 * committed yet, they release the reader if one was created, commit the writer and free the mutex.
 * A second Commit or Dispose then does nothing.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.DirSyncMatcher;
    using Ellavan.ADA.DirSyncMatcher.Pockets;
    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services.Security;
    using Ellavan.Common.Services.Threading;

    internal class SynchronousPocketAccessor : ISynchronousPocketAccessor<ADChangeElem>, IDisposable
    {
        private readonly string mutexName;
        private readonly SingleInstance singleInstance;
        private readonly TimeSpan mutexWaitTimeout;
        private IPocketReader<ADChangeElem> pocketReader;
        private IPocketWriter<ADChangeElem> pocketWriter;
        /// <summary>
        /// Makes the commit path run only once, even when Commit is followed by Dispose.
        /// </summary>
        private bool isCommitted;
        /// <summary>
        /// Keeps the mutex from being requested again while it is already held, and gates the
        /// commit path, so a session that never called Read or Write commits nothing.
        /// </summary>
        private bool isMutexAcquired;
        private readonly IPocketFactory pocketFactory;

        public SynchronousPocketAccessor(string directoryName, IPocketFactory pocketFactory)
        {
            this.mutexName = this.CreateMutexName(directoryName);
            this.singleInstance = new SingleInstance(this.mutexName);
            // One day; the trace message reports it as 86400 seconds.
            this.mutexWaitTimeout = new TimeSpan(1, 0, 0, 0);
            this.pocketFactory = pocketFactory;
        }

        private IPocketReader<ADChangeElem> PocketReader
        {
            get
            {
                return this.pocketReader ?? (this.pocketReader = this.pocketFactory.CreatePocketReader());
            }
        }

        private IPocketWriter<ADChangeElem> PocketWriter
        {
            get
            {
                return this.pocketWriter ?? (this.pocketWriter = this.pocketFactory.CreatePocketWriter());
            }
        }

        public IEnumerable<ADChangeElem> Read()
        {
            this.CaptureMutex();

            return this.PocketReader.Load();
        }

        /// <summary>
        /// Takes the mutex even when values is empty, then appends each item in order.
        /// </summary>
        public void Write(IEnumerable<ADChangeElem> values)
        {
            this.CaptureMutex();

            ADChangeElem item;
            foreach (var value in values)
            {
                item = value;
                this.PocketWriter.Append(item);
            }
        }

        public void Commit()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (!this.isCommitted)
            {
                if (this.isMutexAcquired)
                {
                    // Only if pocket reader was read. Release means that dump file can be removed only when previous event batch has alredy been read.
                    if (this.pocketReader != null)
                    {
                        this.pocketReader.Release();
                    }
                    // The PocketWriter property creates a writer if Write never ran, so a
                    // read-only session still creates and commits a writer.
                    this.PocketWriter.Commit();
                    this.ReleaseMutex();
                    this.isCommitted = true;
                }
            }
        }

        private void CaptureMutex()
        {
            if (!this.isMutexAcquired)
            {
                Trace.TraceInformation(
                    string.Format("Trying to acquire pocket mutex {0} during {1} seconds.", this.mutexName, this.mutexWaitTimeout.TotalSeconds));

                this.singleInstance.MakeSingleInstance(this.mutexWaitTimeout);
                // Set only after MakeSingleInstance returns, so a wait that throws leaves the flag
                // false and Dispose skips the commit.
                this.isMutexAcquired = true;
            }
        }

        private void ReleaseMutex()
        {
            this.singleInstance.Dispose();
            this.isMutexAcquired = false;
            Trace.TraceInformation("Released pocket mutex " + this.mutexName);
        }

        /// <summary>
        /// The same directory always gives the same name, so every accessor for that directory, in
        /// any process, shares one mutex. The SHA-1 hash gives a fixed-length name whatever
        /// characters the path contains.
        /// </summary>
        private string CreateMutexName(string value)
        {
            var baseValue = value;

            return SynchronizationHelper.CreateGlobalWaitHandleName(Hash.CreateSHA1Hash(baseValue));
        }
    }
}
