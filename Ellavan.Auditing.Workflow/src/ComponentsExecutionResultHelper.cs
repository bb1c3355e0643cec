/*
 * Collapses a set of component execution results into one result. If all are Completed, the result
 * is Completed with a timestamped message; if any Failed, the result is Failed with the failed
 * descriptions joined; anything else gives CompletedPartially with the partial descriptions
 * joined. The scope-item overload takes each item's ExecutionResult and passes the list to the
 * component overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Auditing.Workflow
{
    public class ComponentsExecutionResultHelper
    {
        public static WorkflowComponentExecutionResult AggregateResults(IEnumerable<ScopeItemWorkflowExecutionResult> scopeItemResults)
        {
            return AggregateResults(scopeItemResults.Select(e => e.ExecutionResult).ToList());
        }

        public static WorkflowComponentExecutionResult AggregateResults(IEnumerable<WorkflowComponentExecutionResult> componentResults)
        {
            var executionResults = componentResults.ToList();
            // TrueForAll is true for an empty list, so receiving no results at all also counts as
            // Completed.
            if (executionResults.TrueForAll(e => e.Status == WorkflowComponentStatus.Completed))
                return new WorkflowComponentExecutionResult
                {
                    Description = String.Format(Resources.Messages.CompositeExecutor_YesterdaysActivity_Processed, DateTime.Now),
                    Status = WorkflowComponentStatus.Completed
                };

            if (executionResults.Any(e => e.Status == WorkflowComponentStatus.Failed))
            {
                // The empty-string seed puts a newline before the first entry: failures "A" and
                // "B" give a newline, then "A", a newline, then "B".
                var description =
                    componentResults.ToList().Where(e => e.Status == WorkflowComponentStatus.Failed)
                        .Aggregate(string.Empty, (e, x) => e + Environment.NewLine + x.Description);

                return new WorkflowComponentExecutionResult
                {
                    Description = description,
                    Status = WorkflowComponentStatus.Failed
                };
            }

            // Reached when at least one result is neither Completed nor Failed. Only
            // CompletedPartially descriptions are joined, with the same leading newline.
            var partialDescription = componentResults.ToList()
                .Where(e => e.Status == WorkflowComponentStatus.CompletedPartially)
                .Aggregate(string.Empty, (e, x) => e + Environment.NewLine + x.Description);

            return new WorkflowComponentExecutionResult
            {
                Description = partialDescription,
                Status = WorkflowComponentStatus.CompletedPartially
            };
        }
    }
}
