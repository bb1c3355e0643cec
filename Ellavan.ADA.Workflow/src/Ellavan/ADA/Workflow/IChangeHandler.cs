/*
 * Declares a handler that takes a sequence of changes to process.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Workflow
{
    public interface IChangeHandler
    {
        void Process(IEnumerable<IChange> changes);
    }
}
