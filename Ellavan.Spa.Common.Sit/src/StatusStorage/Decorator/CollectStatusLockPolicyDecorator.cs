/*
 * Serializes access to a wrapped ICollectStatus. Each member makes the matching call on the inner
 * object inside a using block over a new AutoLock built from the shared lock policy, so that
 * AutoLock is disposed when the call returns or throws. Callers get the inner object's results
 * unchanged, and the policy decides what the AutoLock actually guards.
 */
namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class CollectStatusLockPolicyDecorator : ICollectStatus
  {
    private readonly ICollectStatus collectStatus;
    private readonly ILockPolicy lockPolicy;
    public CollectStatusLockPolicyDecorator(ICollectStatus collectStatus, ILockPolicy lockPolicy)
    {
      // Both dependencies go through Throw.IfNullElseReturn with their parameter names before
      // being stored, and the members below use the fields with no further checks.
      this.collectStatus = Throw.IfNullElseReturn<ICollectStatus>(collectStatus, nameof (collectStatus));
      this.lockPolicy = Throw.IfNullElseReturn<ILockPolicy>(lockPolicy, nameof (lockPolicy));
    }

    public void AddCollectError(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.collectStatus.AddCollectError(message);
    }

    public void AddCollectFailed(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.collectStatus.AddCollectFailed(message);
    }

    public void AddCollectWarning(string message)
    {
      using (new AutoLock(this.lockPolicy))
        this.collectStatus.AddCollectWarning(message);
    }

    public void NotifyCollectionStarted()
    {
      using (new AutoLock(this.lockPolicy))
        this.collectStatus.NotifyCollectionStarted();
    }

    public void NotifyCollectFinished()
    {
      using (new AutoLock(this.lockPolicy))
        this.collectStatus.NotifyCollectFinished();
    }

    public bool IsCollectFinished()
    {
      // The return sits inside the using block, so the result is taken from the inner status
      // before the AutoLock is disposed.
      using (new AutoLock(this.lockPolicy))
        return this.collectStatus.IsCollectFinished();
    }
  }
}
