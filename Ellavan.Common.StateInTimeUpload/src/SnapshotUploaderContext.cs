/*
 * Exposes a SnapshotBulkCopyManager as an ISnapshotUploaderContext, forwarding every call to the
 * one manager given to the constructor. Open and Close bracket a bulk operation with the manager's
 * prepare and complete steps and then record the open state. Append, Commit and Refresh forward
 * whatever that state is. The only local logic is the open flag and the skipping of null objects
 * in Append.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public class SnapshotUploaderContext : ISnapshotUploaderContext
    {
        private SnapshotBulkCopyManager _snapshotBulkCopyManager;

        private bool _isOpen;

        public bool IsOpen => _isOpen;

        /// <summary>
        /// The manager is stored as given, with no null check; a null manager fails only at the
        /// first forwarded call.
        /// </summary>
        public SnapshotUploaderContext(SnapshotBulkCopyManager dbManager)
        {
            _snapshotBulkCopyManager = dbManager;
        }

        private void SetIsOpened(bool value)
        {
            _isOpen = value;
        }

        public void Open()
        {
            // The flag is set only after the prepare step returns, so if that step throws, IsOpen
            // keeps its previous value.
            _snapshotBulkCopyManager.PrepareBulkOperation();
            SetIsOpened(true);
        }

        public void Close()
        {
            // The flag is cleared only after the complete step returns, so if that step throws,
            // IsOpen stays true.
            _snapshotBulkCopyManager.CompleteBulkOperation();
            SetIsOpened(false);
        }

        public void Refresh()
        {
            _snapshotBulkCopyManager.Refresh();
        }

        public void Append(IConfRepObject obj)
        {
            // A null object is dropped without error; the HierarchicalData overload below has no
            // such check and passes its argument straight on.
            if (obj != null)
                _snapshotBulkCopyManager.Append(obj);
        }

        public void Append(HierarchicalData data)
        {
            _snapshotBulkCopyManager.Append(data);
        }

        public void Commit()
        {
            _snapshotBulkCopyManager.Commit();
        }
    }
}
