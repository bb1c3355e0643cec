/*
 * Source of raw audit items, returned as one sequence per call.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public interface IAuditDataProvider<T>
    {
        IEnumerable<T> CollectAuditData();
    }
}
