using System;
using System.Linq;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
	// The cleanup step that CleanSTSCorruptedContainerStates calls, lost from the tree; written from
	// that caller and the lock helpers beside it.
	public partial class CleanUnavailableContainersService
	{
		/// <summary>
		/// Removes the local session state of a container that is not usable: all its sessions when
		/// the container no longer exists, its zero session when it exists but is not ready. The
		/// zero-session snapshots are locked for removing first; when one of them is in use the
		/// state is left as it is until a later run. Returns whether the state was removed.
		/// </summary>
		private bool TryCleanCorruptedSTSContainerState(
			ICollectorSessionsExtended collectorSessions,
			IContainerSessionsExtended containerSessions,
			ContainerKey containerKey,
			bool containerExists)
		{
			var zeroSessionSnapshotKeys = containerSessions.ZeroSession.Items.Keys.ToList();

			if (!TryLockZeroSessionSnapshotsForCleanup(zeroSessionSnapshotKeys))
			{
				return false;
			}

			try
			{
				if (containerExists)
				{
					containerSessions.DeleteZeroSession();
				}
				else
				{
					collectorSessions.Delete(containerKey);
				}

				return true;
			}
			catch (Exception ex)
			{
				log.CleanSTSFailed(ex);
				return false;
			}
			finally
			{
				UnlockZeroSessionSnapshots(zeroSessionSnapshotKeys);
			}
		}
	}
}
