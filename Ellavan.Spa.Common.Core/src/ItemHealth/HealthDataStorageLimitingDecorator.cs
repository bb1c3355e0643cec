/*
 * Wraps a HealthData store so that a write reaches it only when a coarse form of the data changes.
 * Each Set builds a copy of the input, clears its not-reported levels and caps every positive
 * event count at 1. It then compares that reduced form with the last one this instance wrote. Get
 * and Delete pass straight through, so what Get returns is the stored reduced data, not the
 * caller's full counts.
 */
using System;
using System.Linq;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.ItemHealth
{
    public class HealthDataStorageLimitingDecorator : IStorageAccessor<HealthData>
    {
        private readonly IStorageAccessor<HealthData> _target;
        /// <summary>
        /// Last reduced data written, held in memory by this instance only; it is null until the
        /// first Set, so the first Set always writes.
        /// </summary>
        private HealthData _previousData;

        public HealthDataStorageLimitingDecorator(IStorageAccessor<HealthData> target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            _target = target;
        }

        public HealthData Get()
        {
            return _target.Get();
        }

        public void Set(HealthData healthData)
        {
            var modifiedData = CreateModifiedData(healthData);

            // Example: counts {Error:3} and then {Error:7} both reduce to {Error:1}, so the second
            // Set writes nothing; going from {Error:0} to {Error:2} does write.
            if (!AreEqual(_previousData, modifiedData))
            {
                _target.Set(modifiedData);
                _previousData = modifiedData;
            }
        }

        public void Delete()
        {
            _target.Delete();
        }

        private HealthData CreateModifiedData(HealthData healthData)
        {
            var helathDataCopy = new HealthData(healthData);

            ClearNotReportedLogLevelsInformation(helathDataCopy);
            UpdateLogEventsSummary(helathDataCopy);

            return helathDataCopy;
        }

        private void ClearNotReportedLogLevelsInformation(HealthData healthData)
        {
            healthData.NotReportedLogLevels.Clear();
        }

        private void UpdateLogEventsSummary(HealthData healthData)
        {
            // The keys are first copied into a list because values are assigned inside the loop.
            foreach (LogEventLevel logEventLevel in healthData.LogEventsSummary.Keys.ToList())
            {
                if (healthData.LogEventsSummary[logEventLevel] > 0)
                {
                    // Zero and negative counts are left as they are, so the stored summary records
                    // only whether a level occurred.
                    healthData.LogEventsSummary[logEventLevel] = 1;
                }
            }
        }

        private bool AreEqual(HealthData first, HealthData second)
        {
            if (first == null || second == null)
                return false;

            // SequenceEqual compares in enumeration order, so the same pairs in a different order
            // count as a change and cause a write.
            return first.Version.Equals(second.Version) &&
                   first.LogEventsSummary.SequenceEqual(second.LogEventsSummary) &&
                   first.NotReportedLogLevels.SequenceEqual(second.NotReportedLogLevels) &&
                   first.IsSynchronizationTaskHasBeenCompleted.Equals(second.IsSynchronizationTaskHasBeenCompleted) &&
                   first.IsDefaultDataColletionTaskHasBeenCompleted.Equals(second.IsDefaultDataColletionTaskHasBeenCompleted);
        }
    }
}
