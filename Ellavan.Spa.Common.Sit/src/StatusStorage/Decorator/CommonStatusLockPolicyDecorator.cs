/*
 * Adds lock-policy scoping to an ICommonStatus on top of StatusClientLockPolicyDecorator, which
 * receives the same inner object and policy. Mutating calls run inside an AutoLock using block.
 * The two lookup methods instead wrap the child status they return in its own lock decorator that
 * shares this.lockPolicy, so later calls on a container or item go through the same policy as the
 * parent.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class CommonStatusLockPolicyDecorator : StatusClientLockPolicyDecorator, 
ICommonStatus, IStatusClient
  {
    private readonly ICommonStatus commonStatus;
    public CommonStatusLockPolicyDecorator(ICommonStatus commonStatus, ILockPolicy lockPolicy):
 base(commonStatus, lockPolicy)
    {
      // The same object handed to the base constructor is kept here as ICommonStatus for the
      // members below.
      this.commonStatus = commonStatus;
    }

    public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>
> containers)
    {
      using (new AutoLock(this.lockPolicy))
        this.commonStatus.SetAvailableContainers(containers);
    }

    /// <summary>
    /// The inner lookup itself runs outside any AutoLock scope, and only the returned container
    /// status is wrapped. Each call creates a new decorator instance.
    /// </summary>
    public IContainerStatus GetContainerStatus(Guid containerId) => new 
ContainerStatusLockPolicyDecorator(this.commonStatus.GetContainerStatus(containerId), this.lockPolicy
);

    public IItemStatus GetItemStatus(HostItemKey itemKey) => new 
ItemStatusLockPolicyDecorator(this.commonStatus.GetItemStatus(itemKey), this.lockPolicy);

    public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> items)
    {
      using (new AutoLock(this.lockPolicy))
        this.commonStatus.AddZeroSessionImportSucceeded(containerId, items);
    }

    public void AddHistoricalSessionImportSucceeded(
      Guid containerId,
      IEnumerable<HostItemKey> items,
      DateTime sessionTime)
    {
      using (new AutoLock(this.lockPolicy))
        this.commonStatus.AddHistoricalSessionImportSucceeded(containerId, items, sessionTime);
    }
  }
}
