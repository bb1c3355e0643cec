/*
 * Watches this computer's entry under the state-in-time command node and passes the changed
 * configuration to subscribers. OnPathChanged receives a changed path, and TryRetrieveNode ignores
 * paths belonging to other computers and loads the node from the configuration server. The node is
 * then handed, with the computer name, to the subscribed callbacks and disposed once they return.
 */
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management.Configuration;
using System;
using System.IO;
using System.Threading;

internal sealed class SitCommandNode : SubscriptionWatcher
{
  private readonly IConfigServer configServer;
  private readonly string computerName;
  private Action<string, IACNode> nodeChanged;

  public SitCommandNode(IConfigServer configurationService, string computerName)
    : base(Path.Combine(StateInTimeConfigurationPaths.UpdateSITCommandNodeName, computerName), null)
  {
    this.configServer = configurationService;
    this.computerName = computerName;
  }

  public void Subscribe(Action<string, IACNode> function)
  {
    Action<string, IACNode> current = this.nodeChanged;
    Action<string, IACNode> action;
    // This is a lock-free add: the compare-exchange is retried until no other thread has replaced
    // the delegate between the read and the swap.
    do
    {
      action = current;
      Action<string, IACNode> @new = (Action<string, IACNode>) Delegate.Combine((Delegate) action, (Delegate) function);
      current = Interlocked.CompareExchange<Action<string, IACNode>>(ref this.nodeChanged, @new, action);
    }
    while (current != action);
  }

  public void Unsubscribe(Action<string, IACNode> function)
  {
    Action<string, IACNode> current = this.nodeChanged;
    Action<string, IACNode> action;
    // This uses the same retry loop as Subscribe; removing a callback that was never added leaves
    // the delegate unchanged.
    do
    {
      action = current;
      Action<string, IACNode> @new = (Action<string, IACNode>) Delegate.Remove((Delegate) action, (Delegate) function);
      current = Interlocked.CompareExchange<Action<string, IACNode>>(ref this.nodeChanged, @new, action);
    }
    while (current != action);
  }

  protected override void OnPathChanged(string nodePath)
  {
    IACNode node;
    if (!this.TryRetrieveNode(nodePath, out node))
      return;
    // The node is disposed after the handlers return, so subscribers must not keep a reference to
    // it.
    using (node)
    {
      // The field is copied to a local so that a concurrent Unsubscribe cannot null it between the
      // check and the call.
      Action<string, IACNode> handler = this.nodeChanged;
      if (handler == null)
        return;
      handler(this.computerName, node);
    }
  }

  private bool TryRetrieveNode(string nodePath, out IACNode node)
  {
    node = null;
    string path = Path.Combine(StateInTimeConfigurationPaths.UpdateSITCommandNodeName, this.computerName);
    // Only this computer's entry triggers a load. The comparison ignores case and the separator
    // (Path.Combine gives '/' under Mono, the store reports '\' and a leading '\').
    if (!path.Replace('/', '\\').Trim('\\').Equals(nodePath.Replace('/', '\\').Trim('\\'), StringComparison.OrdinalIgnoreCase))
      return false;
    // The node is loaded by the locally built path rather than the reported one, and a null result
    // counts as failure.
    node = this.configServer.RetrieveByPath(path);
    return node != null;
  }
}
