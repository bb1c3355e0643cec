/*
 * Tracks, among classified file objects, the one with the earliest and the one with the latest
 * classification time, keeping each one's page id and time. UpdateDiscoveryScan seeds an empty
 * record from the first qualifying object, then compares each object against both records in UTC.
 * Dispose puts both records back to the empty state, page id 0 and DateTime.MinValue, so the next
 * object seeds them again.
 */
using System;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    public class DataClassificationPropertiesWriter: IDiscoveryScanWriter, IDiscoveryScanInfo, IDisposable
    {
        private DiscoveryScanInfo _leastClassifiedDataObjectInfo;
        private DiscoveryScanInfo _greatestClassifiedDataObjectInfo;

        public DataClassificationPropertiesWriter()
        {
            LeastClassifiedDataObject = new DiscoveryScanInfo();
            GreatestClassifiedDataObject = new DiscoveryScanInfo();
        }

        public void UpdateDiscoveryScan(DataClassificationObject dcObject)
        {
            // Only files with a set classification time count. DateTime.MinValue marks an
            // unclassified object and also marks an empty record.
            if (dcObject.Type != DataObjectType.File 
                || dcObject.ClassifyDateTime == DateTime.MinValue)
                return;
            // Seeding first gives the comparisons below a real time to compare against. For the
            // very first object, both records end up holding that object.
            FillScanInfo(LeastClassifiedDataObject, dcObject);
            FillScanInfo(GreatestClassifiedDataObject, dcObject);
            UpdateLeastClassifiedDataObject(LeastClassifiedDataObject, dcObject);
            UpdateGreatestClassifiedDataObject(GreatestClassifiedDataObject, dcObject);
        }

        private static void FillScanInfo(DiscoveryScanInfo lcInfo, DataClassificationObject dcObject)
        {
            if (lcInfo.ClassifyDateTime != DateTime.MinValue)
                return;
            SetScanInfo(lcInfo, dcObject);
        }

        private static void SetScanInfo(DiscoveryScanInfo lcInfo, DataClassificationObject dcObject)
        {
            SetScanInfo(lcInfo, dcObject.PageId, dcObject.ClassifyDateTime);
        }

        private static void SetScanInfo(DiscoveryScanInfo lcInfo, int pageId, DateTime classifyDateTime)
        {
            lcInfo.PageId = pageId;
            lcInfo.ClassifyDateTime = classifyDateTime;
        }

        private static void UpdateLeastClassifiedDataObject(DiscoveryScanInfo lcInfo, DataClassificationObject dcObject)
        {
            var lcOldDate = lcInfo.ClassifyDateTime;
            var lcOldDateUtc = lcOldDate.ToUniversalTime();
            var lcNewDate = dcObject.ClassifyDateTime;
            // Replaces on ties too: with a stored 10:00 and a new 10:00, the new object's page id
            // wins, while a new 11:00 is ignored.
            if (lcOldDateUtc < lcNewDate.ToUniversalTime())
                return;
            SetScanInfo(lcInfo, dcObject);
        }

        private static void UpdateGreatestClassifiedDataObject(DiscoveryScanInfo lcInfo, DataClassificationObject dcObject)
        {
            var lcOldDate = lcInfo.ClassifyDateTime;
            var lcOldDateUtc = lcOldDate.ToUniversalTime();
            var lcNewDate = dcObject.ClassifyDateTime;
            // Mirrors the earliest-time rule: a time equal to or later than the stored one
            // replaces it, and an earlier one is ignored.
            if (lcOldDateUtc > lcNewDate.ToUniversalTime())
                return;
            SetScanInfo(lcInfo, dcObject);
        }

        public DiscoveryScanInfo LeastClassifiedDataObject
        {
            get { return _leastClassifiedDataObjectInfo; }
            private set { _leastClassifiedDataObjectInfo = value; }
        }

        public DiscoveryScanInfo GreatestClassifiedDataObject
        {
            get { return _greatestClassifiedDataObjectInfo; }
            private set { _greatestClassifiedDataObjectInfo = value; }
        }

        public void Dispose()
        {
            SetScanInfo(LeastClassifiedDataObject, 0, DateTime.MinValue);
            SetScanInfo(GreatestClassifiedDataObject, 0, DateTime.MinValue);
        }
    }
}
