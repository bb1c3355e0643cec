/*
 * Scopes every call on a wrapped IContainerStatus in a using block over a new AutoLock made from
 * the lock policy held by StatusClientLockPolicyDecorator. Each failure or warning record, whether
 * zero-session or historical and whether for a whole container or a single item, is forwarded
 * once, and the AutoLock is disposed afterwards even if the inner call throws. Arguments,
 * including the exception and session time, pass through unchanged.
 * CommonStatusLockPolicyDecorator.GetContainerStatus creates these with the parent's policy, so
 * container records share that policy with the common status.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class ContainerStatusLockPolicyDecorator : StatusClientLockPolicyDecorator, 
IContainerStatus, IStatusClient
  {
    private readonly IContainerStatus containerStatus;
    public ContainerStatusLockPolicyDecorator(IContainerStatus containerStatus, ILockPolicy lockPolicy):
 base(containerStatus, lockPolicy)
    {
      // Stored without its own check, unlike the field in ItemStatusLockPolicyDecorator; the same
      // reference is also handed to the base constructor.
      this.containerStatus = containerStatus;
    }

    public void AddZeroSessionImportContainerFailed(Exception exception)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddZeroSessionImportContainerFailed(exception);
    }

    public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime sessionTime)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddHistoricalSessionImportContainerFailed(exception, sessionTime);
    }

    public void AddHistoricalSessionImportItemFailed(
      Exception exception,
      string itemName,
      HostItemKey itemKey,
      DateTime sessionTime)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddHistoricalSessionImportItemFailed(exception, itemName, itemKey, sessionTime);
    }

    public void AddHistoricalSessionImportItemWarning(
      Exception exception,
      string itemName,
      HostItemKey itemKey,
      DateTime sessionTime)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddHistoricalSessionImportItemWarning(exception, itemName, itemKey, sessionTime);
    }

    public void AddZeroSessionImportItemFailed(Exception exception, string itemName, HostItemKey itemKey
)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddZeroSessionImportItemFailed(exception, itemName, itemKey);
    }

    public void AddZeroSessionImportItemWarning(Exception exception, string itemName, HostItemKey 
itemKey)
    {
      using (new AutoLock(this.lockPolicy))
        this.containerStatus.AddZeroSessionImportItemWarning(exception, itemName, itemKey);
    }
  }
}
