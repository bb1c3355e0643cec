/*
 * Groups workflows into one IWorkflow whose Run calls each child in the order added. An exception
 * from a child ends the loop, so later children do not run.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public class CompositeWorkflow : IWorkflow
    {
        List<IWorkflow> workflows = new List<IWorkflow>();

        public CompositeWorkflow()
        {
        }

        public CompositeWorkflow(params IWorkflow[] workflows)
        {
            this.workflows.AddRange(workflows);
        }

        public CompositeWorkflow(IEnumerable<IWorkflow> workflows)
        {
            this.workflows.AddRange(workflows);
        }

        public void Run()
        {
            foreach (var workflow in workflows)
            {
                workflow.Run();
            }
        }

        public void AddWorkflow(IWorkflow workflow)
        {
            workflows.Add(workflow);
        }
    }
}
