/*
 * Wraps an IStatusClient so that each call runs while an AutoLock on the given lock policy is
 * held. The using block disposes the lock when the inner call returns or throws. Every method is a
 * plain forward with no logic of its own.
 */
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Common.Sit.StatusStorage
{
  internal class StatusClientLockPolicyDecorator : IStatusClient
  {
    protected readonly ILockPolicy lockPolicy;
    private readonly IStatusClient client;

    public StatusClientLockPolicyDecorator(IStatusClient client, ILockPolicy lockPolicy)
    {
      this.client = Throw.IfNullElseReturn(client, nameof(client));
      this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
    }

    public void Clear(string context)
    {
      // The lock spans the entire inner call, so any read followed by a write inside it shares one
      // hold.
      using (new AutoLock(lockPolicy))
      {
        client.Clear(context);
      }
    }

    /// <summary>
    /// Any delegation by the inner client from this overload to its two-argument form stays inside
    /// this single hold and does not pass back through the decorator.
    /// </summary>
    public void AddError(string context)
    {
      using (new AutoLock(lockPolicy))
      {
        client.AddError(context);
      }
    }

    public void AddWarning(string context)
    {
      using (new AutoLock(lockPolicy))
      {
        client.AddWarning(context);
      }
    }

    public void AddError(string context, string appendContext)
    {
      using (new AutoLock(lockPolicy))
      {
        client.AddError(context, appendContext);
      }
    }

    public void AddWarning(string context, string appendContext)
    {
      using (new AutoLock(lockPolicy))
      {
        client.AddWarning(context, appendContext);
      }
    }
  }
}
