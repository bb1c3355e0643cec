/*
 * Results are equal when Status and Description match; Time and ServiceRecords are ignored, and
 * the hash XORs the same two values to stay consistent with Equals.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public class WorkflowComponentExecutionResultComparer : IEqualityComparer<WorkflowComponentExecutionResult>
    {
        public bool Equals(WorkflowComponentExecutionResult x, WorkflowComponentExecutionResult y)
        {
            return
                x.Status.Equals(y.Status)
                &&
                x.Description.Equals(y.Description)
                ;
        }

        public int GetHashCode(WorkflowComponentExecutionResult obj)
        {
            return obj.Status.GetHashCode() ^ obj.Description.GetHashCode();
        }
    }
}
