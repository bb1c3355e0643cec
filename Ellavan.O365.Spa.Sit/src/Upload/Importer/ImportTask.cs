/*
 * Describes what to import. ImportTask carries the drill-down set provider and the risk assessment
 * flag alongside the base task's lists. ImportTaskAdapter copies such a task into one whose import
 * entries create SnapshotRiskReader instances, each pairing a snapshot reader with drill-down sets
 * from the provider.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Upload.Importer
{
    internal class ImportTask
        : Ellavan.Common.SitLib.Upload.Importer.ImportTask<ICreationPolicy<ISnapshotReader>>
    {
        /// <summary>
        /// Maps a snapshot reader to a function from a site name offset to that site's drill-down
        /// sets.
        /// </summary>
        private readonly Func<ISnapshotReader, Func<int, IEnumerable<DrillDownSet>>> drillDownSetList;
        public ImportTask(Func<ISnapshotReader, Func<int, IEnumerable<DrillDownSet>>
                    > reader) => drillDownSetList = reader;

        public Func<ISnapshotReader, Func<int, IEnumerable<DrillDownSet>>
            > DrillDownSetList => drillDownSetList;

        /// <summary>
        /// Fits the constructor argument when there is no drill-down data: both the reader and the
        /// offset are ignored, and each call yields a new empty array.
        /// </summary>
        public static Func<int, IEnumerable<DrillDownSet>> EmptyDrillDownSet(ISnapshotReader reader)
            => siteNameOffset => new DrillDownSet[0];

        /// <summary>
        /// False until set.
        /// </summary>
        bool isRiskAssessmentEnabled;
        public bool IsRiskAssessmentEnabled
        {
            get => isRiskAssessmentEnabled;
            set => isRiskAssessmentEnabled = value;
        }
    }

    internal class ImportTaskAdapter : Ellavan.Common.SitLib.Upload.Importer.ImportTask<ICreationPolicy<SnapshotRiskReader>>
    {
        public ImportTaskAdapter(
            Ellavan.Common.SitLib.Upload.Importer.ImportTask<Ellavan.Common.Sit.CreationPolicy.ICreationPolicy<ISnapshotReader>> task,
            Func<ISnapshotReader, Func<int, System.Collections.Generic.IEnumerable<Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown.DrillDownSet>>> ddsetProvider)
        {
            // Each list is cleared before copying so it holds only the task's entries. Entries are
            // wrapped, not created, so no reader is opened here.
            ImportList.Clear();
            foreach (var kvp in task.ImportList)
                ImportList.Add(kvp.Key, new SnapshotRiskReaderCreationPolicy(kvp.Value, ddsetProvider));

            ExistingItemList.Clear();
            foreach (var item in task.ExistingItemList)
                ExistingItemList.Add(item);

            DatabaseItemNameToItemName.Clear();
            foreach (var kvp in task.DatabaseItemNameToItemName)
                DatabaseItemNameToItemName.Add(kvp.Key, kvp.Value);
        }
    }
}
