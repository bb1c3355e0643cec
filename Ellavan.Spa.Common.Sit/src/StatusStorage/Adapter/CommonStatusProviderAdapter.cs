/*
 * Exposes a common status object through ICommonStatus and IStatusClient by forwarding every call
 * to whatever instance the wrapped provider returns at that moment. Nothing is held between calls:
 * each method calls Get on the provider and passes its arguments through unchanged, returning the
 * result where there is one. Null handling, validation and storage are left to the instance the
 * provider returns.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Adapter;

using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;

internal class CommonStatusProviderAdapter
    : ICommonStatus, IStatusClient
{
    /// <summary>
    /// The provider is kept instead of the status object, so each call reaches the instance the
    /// provider hands out at call time.
    /// </summary>
    private readonly IProvider<ICommonStatus> commonStatusProvider;

    public CommonStatusProviderAdapter(IProvider<ICommonStatus> commonStatusProvider)
    {
        // A null provider is rejected when the adapter is built, so no forwarding method has to
        // check for it later.
        this.commonStatusProvider = Throw.IfNullElseReturn(commonStatusProvider, "status provider");
    }

    public IContainerStatus GetContainerStatus(Guid containerId)
    {
        return this.commonStatusProvider.Get().GetContainerStatus(containerId);
    }

    public IItemStatus GetItemStatus(HostItemKey itemKey)
    {
        return this.commonStatusProvider.Get().GetItemStatus(itemKey);
    }

    public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> containers)
    {
        this.commonStatusProvider.Get().SetAvailableContainers(containers);
    }

    public void AddError(string message)
    {
        this.commonStatusProvider.Get().AddError(message);
    }

    public void AddWarning(string message)
    {
        this.commonStatusProvider.Get().AddWarning(message);
    }

    /// <summary>
    /// The keyed overloads take the status key first and the message second, the same order the
    /// target's overloads use.
    /// </summary>
    public void AddError(string statusKey, string message)
    {
        this.commonStatusProvider.Get().AddError(statusKey, message);
    }

    public void AddWarning(string statusKey, string message)
    {
        this.commonStatusProvider.Get().AddWarning(statusKey, message);
    }

    public void Clear(string statusKey)
    {
        this.commonStatusProvider.Get().Clear(statusKey);
    }

    public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> itemKeys)
    {
        this.commonStatusProvider.Get().AddZeroSessionImportSucceeded(containerId, itemKeys);
    }

    public void AddHistoricalSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> itemKeys, DateTime importTime)
    {
        this.commonStatusProvider.Get().AddHistoricalSessionImportSucceeded(containerId, itemKeys, importTime);
    }
}
