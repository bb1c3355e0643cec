/*
 * Passes upload-failure, upload-warning and snapshot-check log calls to the ILog components given
 * at construction, and acts as a single ILog itself. Boolean answers are merged so the composite
 * reports true if any component does.
 */
using System;
using System.Linq;

using Ellavan.Common.Sit.Keys;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
using Ellavan.Common.Sit.Sessions.Session.Zero;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using ILog = Ellavan.Common.Sit.Manager.OperationService.Container.UploadZeroSessionToDatabaseService.ILog;
	internal class UploadZeroSessionToDatabaseServiceLogCompositor : OperationServiceCoreLogCompositorBase<ILog>, ILog
	{
	    public UploadZeroSessionToDatabaseServiceLogCompositor(params ILog[] components)
	        : base(components)
	    {
	    }

		public bool ItemUploadFailed(ItemKey item, Exception exception)
		{
			// Aggregate walks the whole result sequence without stopping at the first true. With
			// no results it returns the seed false, and results false, true give true.
			return ExecuteFunctionForAllComponents(obj => obj.ItemUploadFailed(item, exception)).Aggregate(false, (o, r) => o || r);
		}

		public bool ItemUploadWarning(ItemKey item, Exception exception)
		{
			return ExecuteFunctionForAllComponents(obj => obj.ItemUploadWarning(item, exception)).Aggregate(false, (o, r) => o || r);
		}

		public void CheckSnapshotFailed(ZeroSessionSnapshotKey key, Exception exception)
		{
			ExecuteActionForAllComponents(obj => obj.CheckSnapshotFailed(key, exception));
		}
	}
}
