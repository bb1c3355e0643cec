/*
 * Adapts a SnapshotBulkCopyManager to ISnapshotUploaderContext for permission data. Open prepares
 * the permission bulk operation and Close completes it, and IsOpen records which of the two ran
 * last. Append and Commit forward to the manager between those calls.
 */
namespace Ellavan.Common.StateInTimeUpload
{
	public class PermissionSnapshotUploaderContext : ISnapshotUploaderContext
	{
		#region Fields

		private SnapshotBulkCopyManager dbManager;
		private bool isOpen;

		#endregion

		#region Constructors

		public PermissionSnapshotUploaderContext(SnapshotBulkCopyManager dbManager)
		{
			this.dbManager = dbManager;
		}

		#endregion

		#region Public properties

		public bool IsOpen
		{
			get { return this.isOpen; }
			private set { this.isOpen = value; }
		}

		#endregion

		#region Public methods

		public void Open()
		{
			this.dbManager.PreparePermissionBulkOperation();
			// The flag is set only after the prepare call returns, so a prepare that throws leaves
			// IsOpen false.
			this.IsOpen = true;
		}

		public void Close()
		{
			this.dbManager.CompletePermissionBulkOperation();
			this.IsOpen = false;
		}

		public void Refresh()
		{
			this.dbManager.Refresh();
		}

		public void Append(IConfRepObject obj)
		{
			// Objects that are not IConfRepSecurityObject are skipped with no error.
			IConfRepSecurityObject securityObject = obj as IConfRepSecurityObject;

			if (securityObject != null)
				this.dbManager.Append(securityObject);
		}

		public void Append(HierarchicalData data)
		{
			this.dbManager.Append(data);
		}

		public void Commit()
		{
			this.dbManager.Commit();
		}

		#endregion
	}
}
