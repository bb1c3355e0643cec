// Part of EventManager, missing from the tree and written from its callers: a control of the
// add-scope-item window that edits one kind of source (AddScopeItemForm reads Source after
// ValidateSource passes).
using sessioninterfaces.ComputerCollectionTypes;

namespace EventManager.UI.DiscoveryControls
{
    public interface ISourceSelector
    {
        SharedObjectSource Source { get; }
        bool ValidateSource();
    }
}
