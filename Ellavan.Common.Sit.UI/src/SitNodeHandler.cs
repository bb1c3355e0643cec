/*
 * Reacts to path changes reported by the subscription base class: when the changed path matches
 * the configured status node path, it fetches that node from the current config server and passes
 * it to every handler registered through AddHandler. Handlers live in one multicast delegate that
 * AddHandler and RemoveHandler replace with compare-and-swap loops, so registration takes no lock
 * and Notify invokes a single consistent snapshot.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Handler;

sealed class SitNodeHandler : SubscriptionHandlerBase
{
    private readonly IProvider<IConfigServer> _configServerProvider;
    private readonly string _sitStatusNodePath;
    private Action<IACNode> _handlerCore;

    /// <summary>
    /// The base subscription is made under the CommandName constant; sitStatusNodePath is used only
    /// afterwards, to match changes and fetch the node.
    /// </summary>
    public SitNodeHandler(IProvider<IConfigServer> configServerProvider, string sitStatusNodePath, ICommandHandlerLog log) : base(SitConstants.Messages.CommandName, log)
    {
        _configServerProvider = Throw.IfNullElseReturn(configServerProvider, "configServerProvider");
        _sitStatusNodePath = Throw.IfNullOrEmptyElseReturn(sitStatusNodePath, "sitStatusNodePath");
    }

    public void AddHandler(Action<IACNode> sitStatusNodeProviderChangedHandler)
    {
        var localValue = _handlerCore;

        Action<IACNode> currrenValue;

        do
        {
            currrenValue = localValue;

            var newValue = (Action<IACNode>)Delegate.Combine(currrenValue, sitStatusNodeProviderChangedHandler);

            // CompareExchange returns what _handlerCore held; if another thread swapped in a
            // different delegate since it was read, that value differs from currrenValue and the
            // loop retries on it instead of losing that change.
            localValue = System.Threading.Interlocked.CompareExchange(ref _handlerCore, newValue, currrenValue);

        } while (localValue != currrenValue);
    }

    public void RemoveHandler(Action<IACNode> sitStatusNodeProviderChangedHandler)
    {
        var localValue = _handlerCore;

        Action<IACNode> currrentValue;

        do
        {
            currrentValue = localValue;

            // Delegate.Remove returns the list unchanged when the handler is absent, and null once
            // the last one goes.
            var newValue = (Action<IACNode>)Delegate.Remove(currrentValue, sitStatusNodeProviderChangedHandler);
            
            localValue = System.Threading.Interlocked.CompareExchange(ref _handlerCore, newValue, currrentValue);

        } while (localValue != currrentValue);
    }
    protected override void OnPathChanged(string affectedPath)
    {
        IACNode sitStatusNode;

        if(!IsSitStatusProviderAffected(affectedPath, out sitStatusNode))
            return;

        Notify(sitStatusNode);
    }

    private bool IsSitStatusProviderAffected(string changedNode, out IACNode sitStatusNode)
    {
        sitStatusNode = null;

        // Example: "/Sit/Status" and "\sit\status\" both reduce to sit\status ignoring case and
        // match; Trim strips only leading and trailing backslashes, so a doubled inner separator
        // still fails.
        var sitStatusProviderNode = Ellavan.Common.Sit.UI.SitStatusNodePathAccessor.UpdateSitCommandNodePath(_sitStatusNodePath);

        // Case is ignored, so a change reported with different casing of the same path still
        // counts; so is the separator (Path.Combine gives '/' under Mono, the store reports '\'
        // and a leading '\').
        if (!sitStatusProviderNode.Replace('/', '\\').Trim('\\').Equals(changedNode.Replace('/', '\\').Trim('\\'), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // A match with no node at that path yields null, and no notification is sent.
        sitStatusNode = RetrieveSitStatusNode();

        return sitStatusNode != null;
    }

    private IACNode RetrieveSitStatusNode()
    {
        var configServer = _configServerProvider.Get();
        var sitStatusNodePathWithAsterisk = Ellavan.Common.Sit.UI.SitStatusNodePathAccessor.UpdateSitCommandNodePath(_sitStatusNodePath);
        var sitStatusNode = configServer.RetrieveByPath(sitStatusNodePathWithAsterisk);

        return sitStatusNode;
    }

    private void Notify(IACNode sitStatusNode)
    {
        // Reading the field once keeps a concurrent RemoveHandler from nulling it between the
        // check and the call. If a handler throws, later handlers are skipped and the base class
        // logs the exception.
        var localHandler = _handlerCore;

        if (localHandler == null)
        {
            return;
        }

        localHandler(sitStatusNode);
    }
}
