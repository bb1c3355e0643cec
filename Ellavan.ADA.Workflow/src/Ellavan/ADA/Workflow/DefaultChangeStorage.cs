// Added: lost from the tree; written from its callers (015's ChangeHandlerBuilder, 017's conveyor
// factories hand it to TransactionHandler): the change storage of a collector that keeps no changes
// of its own apart from the buffer, so there is nothing to empty.
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;

namespace Ellavan.ADA.Workflow
{
    public class DefaultChangeStorage<T> : IChangeStorage<T>
    {
        public void Clear()
        {
        }
    }
}
