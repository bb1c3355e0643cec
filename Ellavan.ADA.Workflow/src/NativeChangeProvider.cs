/*
 * Builds the native change list by comparing the previous and current snapshots in the warehouse,
 * as named by the snapshot info provider. It then records the object count in shared settings.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;

using Ellavan.Common.Services.Threading;

internal sealed class NativeChangeProvider : INativeChangeProvider
{
    private string warehousePath;
    private ISnapshotInfoProvider snapshotInfoProvider;

    private readonly IAdObjectCounter objectCounter;
    private ICancellationToken cancellationToken;

    public NativeChangeProvider(string pathToWarehouse, ISnapshotInfoProvider snapshotProvider, IAdObjectCounter retriever,
        ICancellationToken cancellationToken = null)
    {
        this.warehousePath = pathToWarehouse;
        this.snapshotInfoProvider = snapshotProvider;
        this.objectCounter = retriever;
        this.cancellationToken = cancellationToken;
    }

    public IList<ADChangeElem> GetNativeChanges()
    {
        SnapshotPairInfo snpPairInfo = this.snapshotInfoProvider.GetSnapshotInfo();

        var helper = new SnapshotDataProviderHelper(this.objectCounter);
        // The cancellation token may be null and is passed straight through.
        IList<ADChangeElem> data = helper.CompareSnapshots(this.warehousePath, snpPairInfo.Previous.Name, snpPairInfo.Current.Name, this.cancellationToken);

        // The count is read only after the comparison, which was handed the same counter. Each
        // call adds another entry.
        SuperSettings.Instance.SharedData.ObjectsCount.Add(this.objectCounter.ObjectsCount);
        return data;
    }
}
