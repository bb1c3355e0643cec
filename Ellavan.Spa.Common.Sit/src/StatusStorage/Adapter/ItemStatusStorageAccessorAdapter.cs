/*
 * Stores one item's status as a keyed entry inside its container's ContainerStatus, one level
 * below the container adapter. Every operation reads the container status through the wrapped
 * accessor, edits its ItemStatuses list and writes it back. When that accessor is a
 * ContainerStatusStorageAccessorAdapter, each item write therefore also rewrites the container
 * entry and then the whole CommonStatus.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Adapter;

using System.Linq;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

internal class ItemStatusStorageAccessorAdapter : IStorageAccessor<ItemStatus>
{
    private readonly HostItemKey itemKey;
    private readonly IStorageAccessor<ContainerStatus> containerStatusAccessor;

    public ItemStatusStorageAccessorAdapter(IStorageAccessor<ContainerStatus> containerStatusAccessor, HostItemKey itemKey)
    {
        this.containerStatusAccessor = Throw.IfNullElseReturn(containerStatusAccessor, "containerStatusAccessor");
        this.itemKey = Throw.IfNullElseReturn(itemKey, "hostItemKey");
    }

    public ItemStatus Get()
    {
        ContainerStatus content = this.containerStatusAccessor.Get();
        if (content is null || content.ItemStatuses.Any(i => i.Key.Equals(this.itemKey)) is false)
        {
            return null;
        }

        return content.ItemStatuses.First(i => i.Key.Equals(this.itemKey)).Value;
    }

    public void Set(ItemStatus itemStatus)
    {
        // An item with zero statuses is removed rather than stored. For example, after the last
        // status is cleared, Count is 0 and Delete runs, so empty items never remain in storage.
        if (itemStatus.Statuses.Count > 0)
        {
            this.SetItemStatus(itemStatus);
        }
        else
        {
            this.Delete();
        }
    }

    public void Delete()
    {
        ContainerStatus content = this.containerStatusAccessor.Get();
        if (content is not null)
        {
            if (content.ItemStatuses.Any(i => i.Key.Equals(this.itemKey)))
            {
                // The container entry stays in place even when this removal leaves it with no
                // items.
                content.ItemStatuses.RemoveAll(i => i.Key.Equals(this.itemKey));
                this.containerStatusAccessor.Set(content);
            }
        }
    }

    private void SetItemStatus(ItemStatus itemStatus)
    {
        ContainerStatus content = this.containerStatusAccessor.Get();
        if (content is null)
        {
            // A missing container status is created empty, so Set creates the container entry as
            // well.
            content = new ContainerStatus();
        }

        // Removing any entry with this key before adding the new one keeps at most one entry per
        // item.
        content.ItemStatuses.RemoveAll(i => i.Key.Equals(this.itemKey));
        content.ItemStatuses.Add(new(this.itemKey, itemStatus));
        this.containerStatusAccessor.Set(content);
    }
}
