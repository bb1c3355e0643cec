/*
 * Declares a handler that takes a sequence of audit nodes to process.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Workflow.Common
{
    public interface INodeHandler
    {
        void Process(IEnumerable<IACNode> nodes);
    }
}
