/*
 * Stores one container's status as a keyed entry inside the shared CommonStatus. Each operation
 * reads the whole CommonStatus from the wrapped accessor, changes its ContainerStatuses list and
 * writes the whole object back, so the adapter keeps no copy of its own.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Adapter;

using System.Linq;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

internal class ContainerStatusStorageAccessorAdapter : IStorageAccessor<ContainerStatus>
{
    private readonly string containerKey;
    private readonly IStorageAccessor<CommonStatus> commonStatusAccessor;

    public ContainerStatusStorageAccessorAdapter(IStorageAccessor<CommonStatus> commonStatusAccessor, string containerKey)
    {
        this.commonStatusAccessor = Throw.IfNullElseReturn(commonStatusAccessor, "commonStatusAccessor");
        this.containerKey = containerKey;
    }

    public ContainerStatus Get()
    {
        CommonStatus content = this.commonStatusAccessor.Get();
        // Returns null both when nothing is stored yet and when no entry carries this container's
        // key.
        if (content is null || content.ContainerStatuses.Any(i => i.Key.Equals(this.containerKey)) is false)
        {
            return null;
        }

        return content.ContainerStatuses.First(i => i.Key.Equals(this.containerKey)).Value;
    }

    public void Set(ContainerStatus containerStatus)
    {
        this.SetContainerStatus(containerStatus);
    }

    public void Delete()
    {
        CommonStatus content = this.commonStatusAccessor.Get();
        if (content is not null)
        {
            // Writes back only when an entry was actually removed; deleting an absent container
            // causes no store call.
            if (content.ContainerStatuses.Any(i => i.Key.Equals(this.containerKey)))
            {
                content.ContainerStatuses.RemoveAll(i => i.Key.Equals(this.containerKey));
                this.commonStatusAccessor.Set(content);
            }
        }
    }

    private void SetContainerStatus(ContainerStatus containerStatus)
    {
        CommonStatus content = this.commonStatusAccessor.Get();
        if (content is null)
        {
            // A missing CommonStatus is created empty, so the first Set on a fresh store succeeds.
            content = new CommonStatus();
        }

        // Removing every entry with the key before adding keeps at most one entry per container;
        // the replacement goes to the end of the list.
        content.ContainerStatuses.RemoveAll(i => i.Key.Equals(this.containerKey));
        content.ContainerStatuses.Add(new(this.containerKey, containerStatus));
        this.commonStatusAccessor.Set(content);
    }
}
