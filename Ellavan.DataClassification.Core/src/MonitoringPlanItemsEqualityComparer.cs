/*
 * Decides whether stored monitoring plans need re-uploading by comparing an old and a new set of
 * plans. Both sets are sorted by Guid, converted to item strings through
 * DataDiscoveryMonitoringPlansUpdater.ConvertTo and logged at verbose level. They are then checked
 * in turn: first for differing items, then for differing Guids or database names, then for
 * differing names only. The first difference found picks the upload mode.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class MonitoringPlanItemsEqualityComparer
    {
        #region Construction

        public MonitoringPlanItemsEqualityComparer(ILogWriter logWriter)
        {
            _logWriter = logWriter;
        }

        #endregion

        #region Private Static Members
        /// <summary>
        /// Both comparers hold no state, so one shared instance of each serves all calls.
        /// </summary>
        private static readonly MonitoringPlanEqualityComparer MonitoringPlanEqualityComparer = new MonitoringPlanEqualityComparer();
        private static readonly MonitoringPlanNameEqualityComparer MonitoringPlanNameEqualityComparer = new MonitoringPlanNameEqualityComparer();
        #endregion

        #region Public Members

        /// <summary>
        /// ForceCompleteUpdate when the items or the plan identities differ, MonitoringPlanUpdate
        /// when only plan names differ, NoNeedUpdate when all match.
        /// </summary>
        public DataDiscoveryUploadMode Equals(IEnumerable<MonitoringPlan> monitoringPlans, IEnumerable<MonitoringPlan> monitoringPlans2)
        {
            // Sorting by Guid makes the pairwise SequenceEqual checks below independent of input
            // order; OrderBy is stable, so plans sharing a Guid keep their input order.
            var monitoringPlansOrdered = monitoringPlans.OrderBy(x => x.Guid).ToList();
            var monitoringPlans2Ordered = monitoringPlans2.OrderBy(x => x.Guid).ToList();

            // Only the Value of each converted entry is kept, as a string, for the set comparison
            // and logging.
            var monitoringPlansItems = DataDiscoveryMonitoringPlansUpdater.ConvertTo(monitoringPlansOrdered).Select(x => x.Value).ToList();
            var monitoringPlans2Items = DataDiscoveryMonitoringPlansUpdater.ConvertTo(monitoringPlans2Ordered).Select(x => x.Value).ToList();

            Log(monitoringPlansOrdered, monitoringPlansItems);
            Log(monitoringPlans2Ordered, monitoringPlans2Items);

            // Except works on distinct values, so duplicate items or a different number of copies
            // of an item do not force a complete update; only an item present on one side alone does.
            if (monitoringPlans2Items.Except(monitoringPlansItems).Any() || monitoringPlansItems.Except(monitoringPlans2Items).Any())
            {
                return DataDiscoveryUploadMode.ForceCompleteUpdate;
            }

            // A different count, Guid or database name in any pair also forces a complete update.
            if (!monitoringPlansOrdered.SequenceEqual(monitoringPlans2Ordered, MonitoringPlanEqualityComparer))
            {
                return DataDiscoveryUploadMode.ForceCompleteUpdate;
            }

            // Example: same Guids and databases with names "Plan A" and "plan b" give
            // MonitoringPlanUpdate, while "Plan A" and "PLAN A" match ignoring case and fall
            // through to NoNeedUpdate.
            if (monitoringPlansOrdered.SequenceEqual(monitoringPlans2Ordered, MonitoringPlanEqualityComparer) && !monitoringPlansOrdered.SequenceEqual(monitoringPlans2Ordered, MonitoringPlanNameEqualityComparer))
            {
                return DataDiscoveryUploadMode.MonitoringPlanUpdate;
            }

            return DataDiscoveryUploadMode.NoNeedUpdate;
        }

        private void Log(IEnumerable<MonitoringPlan> monitoringPlans, IEnumerable<string> itemsConverted)
        {
            // Each collection is joined one entry per line after a header line; the strings are
            // built before the call, whatever the verbose trace setting.
            LogWriter.TraceVerbose(System.Environment.NewLine + "MonitoringPlans: collection of "  + System.Environment.NewLine + string.Join(System.Environment.NewLine, monitoringPlans.Select(x => MonitorinPlanToString(x)).ToArray()));
            LogWriter.TraceVerbose(System.Environment.NewLine + "MonitoringPlanItemsConverted: collection of " + System.Environment.NewLine + string.Join(System.Environment.NewLine, itemsConverted.ToArray()));
        }

        private static string MonitorinPlanToString(MonitoringPlan x)
        {
            // Database and SqlServer are read from the plan's Database object, which must be
            // non-null here.
            return string.Format("Guid: {0}, Name: {1}, Database: {2}, SqlServer: {3}", x.Guid, x.Name, x.Database.Database, x.Database.SqlServer);
        }

        #endregion

        #region Properties

        private ILogWriter LogWriter
        {
            get { return _logWriter; }
        }

        #endregion

        #region Fields

        private readonly ILogWriter _logWriter;
        #endregion
    }
}
