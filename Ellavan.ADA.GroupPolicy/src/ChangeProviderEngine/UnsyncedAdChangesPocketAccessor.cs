/*
 * Stores AD changes that are not yet synchronized and loads them again, on top of a synchronous
 * pocket accessor, dropping changes older than the configured lifetime when writing. The inner
 * accessor is fetched lazily from the factory on the first Read, Write, Commit or Dispose. Dispose
 * clears it, so the next call gets a fresh accessor. Read copies everything into a list and
 * swallows errors, so a broken pocket yields only the changes loaded before the failure.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Ellavan.ADA.Common;
    using Ellavan.Common.Services;
    
    internal class UnsyncedAdChangesPocketAccessor : IUnsyncedAdChangesPocketAccessor, IDisposable
    {
        private ISynchronousPocketAccessor<ADChangeElem> synchronousPocket;
        private readonly ISynchronousPocketFactory<ADChangeElem> factory;
        private readonly UnsyncedAdChangesPocketSettings settings;

        public UnsyncedAdChangesPocketAccessor(ISynchronousPocketFactory<ADChangeElem> factory, UnsyncedAdChangesPocketSettings settings)
        {
            this.factory = factory;
            this.settings = settings;
        }

        private ISynchronousPocketAccessor<ADChangeElem> SynchronousPocket
        {
            get
            {
                return this.synchronousPocket ?? (this.synchronousPocket = this.Factory.GetSynchronousPocketAccessor());
            }
        }

        private ISynchronousPocketFactory<ADChangeElem> Factory
        {
            get
            {
                return this.factory;
            }
        }

        private UnsyncedAdChangesPocketSettings Settings
        {
            get
            {
                return this.settings;
            }
        }

        private TimeSpan PocketLifeTime
        {
            get
            {
                return this.Settings.PocketLifeTime;
            }
        }

        public IEnumerable<ADChangeElem> Read()
        {
            return this.ReadFilteredChanges();
        }

        public void Write(IList<ADChangeElem> entries)
        {
            this.WriteFilteredChanges(entries);
        }

        public void Commit()
        {
            Trace.TraceInformation("Saving unsync updates ...");
            // Commits through the inner accessor but keeps it. With SynchronousPocketAccessor, a
            // later Dispose then finds the session already committed and does nothing.
            this.SynchronousPocket.Commit();
        }

        public void Dispose()
        {
            // Going through the SynchronousPocket property means disposing an instance that was
            // never used still creates an inner accessor just to dispose it.
            this.SynchronousPocket.Dispose();
            this.synchronousPocket = null;
        }

        private IEnumerable<ADChangeElem> ReadFilteredChanges()
        {
            var changes = new List<ADChangeElem>();

            try
            {
                Trace.TraceInformation("Loading unsync data ...");
                const string OpeningUnsyncChangesDataMessage = "Opening unsync updates ...";
                TraceHelper.TraceVerbose(OpeningUnsyncChangesDataMessage);

                int loadedChanges = 0;

                // Copied into a list so the caller gets a finished collection and errors during
                // enumeration are caught here.
                foreach (var change in this.SynchronousPocket.Read())
                {
                    if (TraceHelper.TraceLevel >= Ellavan.Common.Services.RichTraceLevel.Verbose)
                    {
                        TraceHelper.TraceVerbose(change.ToString());
                    }

                    changes.Add(change);
                    loadedChanges++;
                }

                Trace.TraceInformation("Loaded unsynced changes: {0} changes", loadedChanges);
            }
            catch (Exception e)
            {
                // Exceptions are logged, not rethrown, and whatever was loaded before the failure
                // is returned, possibly an empty list.
                Trace.TraceError("Could not open unsync data pocket. Exception: {0}", e);
            }

            return changes;
        }

        private void WriteFilteredChanges(IList<ADChangeElem> changes)
        {
            Trace.TraceInformation(string.Format("Writing {0} unsynced changes ...", changes.Count));

            // Where is lazy, so the expiry check runs while the pocket writer enumerates. The
            // count traced above is taken before filtering.
            this.SynchronousPocket.Write(this.FilterChanges(changes));
        }

        private IEnumerable<ADChangeElem> FilterChanges(IList<ADChangeElem> changes)
        {
            return changes.Where(this.FilterChange);
        }

        /// <summary>
        /// A change counts as expired when its age reaches the lifetime. Example: with a
        /// 3600-second lifetime, a change modified two hours ago has an age of 7200 seconds, which
        /// is at least 3600, so it is dropped. A lifetime of zero drops everything not dated in the
        /// future.
        /// </summary>
        private bool IsExpired(ADChangeElem adCee)
        {
            DateTime now = DateTime.UtcNow;
            return now - adCee.ModificationTime >= this.PocketLifeTime;
        }

        private bool FilterChange(ADChangeElem adCee)
        {
            if (this.IsExpired(adCee))
            {
                Trace.TraceError("Filter out unsync AD change: " + adCee.Name + " - expired.");
                return false;
            }

            return true;
        }
    }
}
