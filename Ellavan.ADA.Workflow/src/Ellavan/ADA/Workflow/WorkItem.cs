/*
 * Abstract base for work items that leaves the processing step to subclasses and exposes a
 * read-only name.
 */
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Workflow
{
    public abstract class WorkItem : IWorkItem
    {
        private readonly string _name;

        public string Name
        {
            get { return _name; }
        }

        public abstract void Process();
    }
}
