/*
 * Extends the shared operation-service status logging with per-item status. Item upload errors,
 * warnings and snapshot-check failures go to a registrator for that item. That registrator is
 * created on first use through the creation policy and reused for later reports. A successful
 * operation clears the cache before the base success handling runs.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.OperationService.Container;
using Ellavan.Common.Sit.Sessions.Session;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UploadZeroSessionToDatabaseServiceLogStatus : OperationServiceCoreLogStatus, UploadZeroSessionToDatabaseService.ILog, global::Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
{
	private readonly ICreationPolicy<ItemKey, IStatusRegistrator> _itemStatusRegistratorCreationPolicy;

	private readonly Dictionary<ItemKey, IStatusRegistrator> _itemStatusRegistrator;

	public UploadZeroSessionToDatabaseServiceLogStatus(IStatusRegistrator statusRegistrator, ICreationPolicy<ItemKey, IStatusRegistrator> itemStatusRegistratorCreationPolicy)
		: base(statusRegistrator)
	{
		_itemStatusRegistratorCreationPolicy = Throw.IfNullElseReturn(itemStatusRegistratorCreationPolicy, "itemStatusRegistratorCreationPolicy");
		_itemStatusRegistrator = new Dictionary<ItemKey, IStatusRegistrator>();
	}

	public bool ItemUploadFailed(ItemKey itemKey, Exception exception)
	{
		return GetItemStatusRegistrator(itemKey).AddError(exception);
	}

	public bool ItemUploadWarning(ItemKey itemKey, Exception exception)
	{
		return GetItemStatusRegistrator(itemKey).AddWarning(exception);
	}

	public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroItemSessionSnapshotKey, Exception exception)
	{
		// Snapshot-check failures are filed under the item the snapshot belongs to, so they share
		// that item's registrator with its upload reports.
		GetItemStatusRegistrator(zeroItemSessionSnapshotKey.ItemKey).AddError(exception);
	}

	public override void ExecuteOperationSucceeded()
	{
		// Clearing first means the next run creates fresh item registrators instead of adding to
		// this run's ones.
		_itemStatusRegistrator.Clear();
		base.ExecuteOperationSucceeded();
	}

	private IStatusRegistrator GetItemStatusRegistrator(ItemKey itemKey)
	{
		if (!_itemStatusRegistrator.ContainsKey(itemKey))
		{
			_itemStatusRegistrator.Add(itemKey, _itemStatusRegistratorCreationPolicy.Create(itemKey));
		}
		return _itemStatusRegistrator[itemKey];
	}
}
