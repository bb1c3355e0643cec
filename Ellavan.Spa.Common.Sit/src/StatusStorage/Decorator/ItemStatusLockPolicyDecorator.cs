/*
 * Lock-policy decorator for IItemStatus. Each collect-related call (adding errors, failures and
 * warnings, marking the collect finished, the finished check, and clearing errors or warnings)
 * runs on the wrapped item status inside a using block over a new AutoLock from the base class's
 * policy, so the AutoLock is disposed after the call.
 * CommonStatusLockPolicyDecorator.GetItemStatus builds these with the parent's policy.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class ItemStatusLockPolicyDecorator : StatusClientLockPolicyDecorator, 
IItemStatus, IStatusClient
  {
    private readonly IItemStatus itemStatus;
    public ItemStatusLockPolicyDecorator(IItemStatus itemStatus, ILockPolicy lockPolicy) : base(
itemStatus, lockPolicy)
    {
      // Passed through Throw.IfNullElseReturn after the base constructor has already received the
      // same reference.
      this.itemStatus = Throw.IfNullElseReturn<IItemStatus>(itemStatus, nameof (itemStatus));
    }

    public void AddCollectError(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.AddCollectError(message);
    }

    public void AddCollectFailed(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.AddCollectFailed(message);
    }

    public void AddCollectWarning(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.AddCollectWarning(message);
    }

    public void AddCollectFinished()
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.AddCollectFinished();
    }

    public bool IsCollectFinished()
    {
      // The finished flag is read inside the using block, so it is returned before the AutoLock is
      // disposed.
      using (new AutoLock(this.lockPolicy))
        return this.itemStatus.IsCollectFinished();
    }

    public void ClearCollectErrors()
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.ClearCollectErrors();
    }

    public void ClearCollectWarnings()
    {
      using (new AutoLock(this.lockPolicy))
        this.itemStatus.ClearCollectWarnings();
    }
  }
}
