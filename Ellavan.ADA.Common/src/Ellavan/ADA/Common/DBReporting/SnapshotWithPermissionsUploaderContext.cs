/*
 * Adapts a BulkCopyManager to the snapshot uploader and uploader-context contracts by forwarding
 * each call to it. Open and Close also prepare and complete the manager's permission bulk
 * operation and keep an open flag.
 */
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.ADA.Common.DBReporting
{
    public class SnapshotWithPermissionsUploaderContext : ISnapshotUploaderContext, ISnapshotUploader
    {
        private BulkCopyManager _manager;

        public SnapshotWithPermissionsUploaderContext(BulkCopyManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Reflects only Open and Close calls made through this instance.
        /// </summary>
        private bool _isOpen;

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        private void SetIsOpen(bool isOpen)
        {
            _isOpen = isOpen;
        }

        public void Open()
        {
            _manager.PreparePermissionBulkOperation();
            SetIsOpen(true);
        }

        public void Close()
        {
            _manager.CompletePermissionBulkOperation();
            SetIsOpen(false);
        }

        public void Refresh()
        {
            _manager.Refresh();
        }

        public void Append(IConfRepObject obj)
        {
            // The as cast passes null to the manager for any object that does not implement
            // IConfRepSecurityObject.
            _manager.Append(obj as IConfRepSecurityObject);
        }

        public void Append(HierarchicalData data)
        {
            _manager.Append(data);
        }

        public void Commit()
        {
            _manager.Commit();
        }
    }
}
