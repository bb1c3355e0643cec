/*
 * Queues snapshots for one session, then uploads them segment by segment. AddSnapshot writes the
 * item and segment records at once and registers property names the tables uploader lacks, so row
 * building can resolve them later; the snapshot itself waits in a list. UploadSession opens the
 * bulk operation, hands each queued segment to the tables uploader, then clears the queue and ends
 * the bulk operation.
 */
using System.Collections.Generic;
using Ellavan.O365.Teams.SIT.Database;
using Ellavan.O365.Teams.Snapshots;

namespace Ellavan.O365.Teams.SIT.Management
{
    public class SessionUploader : IDatabaseSessionUploader
    {
        private readonly IDatabaseOperator _dbOperator;

        private readonly IBulkDatabaseOperator _dbBulkOperator;

        private readonly ISessionTablesUploader _tablesUploader;

        private readonly List<DbSegment> _segments = new List<DbSegment>();

        public SessionUploader(
            IDatabaseOperator dbOperator,
            IBulkDatabaseOperator dbBulkOperator,
            ISessionTablesUploader tablesUploader)
        {
            _dbOperator = dbOperator;
            _dbBulkOperator = dbBulkOperator;
            _tablesUploader = tablesUploader;
        }

        /// <summary>
        /// Add snapshots for uploading.
        /// </summary>
        /// <param name="snapshot">Snapshot.</param>
        /// <param name="itemName">Item name in database.</param>
        public void AddSnapshot(SitSnapshot snapshot, string itemName)
        {
            // Add Item to database.
            var itemId = _dbOperator.AddItem(itemName, _tablesUploader.SessionId);

            // Add Segment to database.
            var segmentId = _dbOperator.AddObjectSegment(
                snapshot.SegmentName,
                _tablesUploader.SessionId);

            // Dictionary of new properties
            var propDic = new Dictionary<string, int>();

            // Add new properties to database, and uploader.
            foreach (var (prop, value) in snapshot.GetAllProperties())
            {
                // The value paired with each name is sent as its friendly name. An unknown name
                // that appears twice in one snapshot makes propDic.Add throw ArgumentException.
                if (!_tablesUploader.ObjectPropertyIdByName.ContainsKey(prop))
                {
                    var ret = _dbOperator.AddObjectProperty(prop, value);

                    // Write id to dic.
                    propDic.Add(prop, ret);
                }
            }

            // Add property dictionary to uploader.
            _tablesUploader.AddObjectProperties(propDic);

            // Create DbSegment and save it for future uploading.
            var segment = new DbSegment(itemId, segmentId, snapshot);

            _segments.Add(segment);
        }

        /// <summary>
        /// Upload all added snapshots.
        /// </summary>
        public void UploadSession(System.Threading.CancellationToken cancellationToken)
        {
            _dbBulkOperator.InitBulkOperation();

            var uploadedCount = 0;

            foreach (var segment in _segments)
            {
                try
                {
                    _tablesUploader.UploadSegment(segment);

                    _dbOperator.SwitchHiddenObjects(_tablesUploader.SessionId, segment.DbItemId, segment.SegmentName);
                }
                finally
                {
                    // Hidden objects are deleted even when the upload or switch throws; the
                    // exception still propagates and leaves the queue unchanged.
                    _dbOperator.DeleteHiddenObjects(_tablesUploader.SessionId);
                }

                uploadedCount++;
                if (cancellationToken.IsCancellationRequested)
                {
                    // Removes the finished segments so a later call resumes with the rest. With
                    // five queued and cancellation seen after the second, segments three to five
                    // remain. EndBulkOperation is not reached on this path.
                    _segments.RemoveRange(0, uploadedCount);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            _segments.Clear();
            _dbBulkOperator.EndBulkOperation();
        }
    }
}
