/*
 * Limits how often the cached dictionary is written to the file: a write is skipped unless at
 * least savingPeriod has passed since the last one, measured with the injected clock. Skipped
 * changes stay only in memory until a later changing call arrives after the period.
 */
using System;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Storage
{
    public class ThrottlingCachingFileStorage<TContext, T> : CachingFileStorage<TContext, T>
    {
        private readonly TimeSpan savingPeriod;
        private readonly IDateTime dateTime;
        private DateTime lastTimeOfSaving;

        public ThrottlingCachingFileStorage(
            string targetFile,
            IFileOperators fileOperators,
            System.Collections.Generic.IEnumerable<Type> knownTypes,
            ICreationPolicy<TContext, T> creationPolicy,
            TimeSpan savingPeriod,
            IDateTime dateTime = null)
            : base(targetFile, fileOperators, knownTypes, creationPolicy)
        {
            this.savingPeriod = savingPeriod;
            this.dateTime = dateTime ?? SystemDateTime.Instance;
            // Starting at MinValue lets the first write go through at once.
            lastTimeOfSaving = DateTime.MinValue;
        }

        protected override void SaveCoreToStorage()
        {
            if (NeedForSaving())
            {
                base.SaveCoreToStorage();
                lastTimeOfSaving = dateTime.UtcNow;
            }
        }

        /// <summary>
        /// With a 5 s period and a write at t=0, a change at t=3 s is not written (3 &lt; 5), while
        /// a change at t=6 s writes the cache including both changes.
        /// </summary>
        private bool NeedForSaving() => dateTime.UtcNow - lastTimeOfSaving >= savingPeriod;
    }
}
