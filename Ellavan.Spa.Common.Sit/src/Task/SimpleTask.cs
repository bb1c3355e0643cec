/*
 * Lets tasks that need neither arguments nor a report implement a shorter TaskAction; the sealed
 * override drops both and forwards the registrator and token.
 */
using System.Threading;
using System.Threading.Tasks;

using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task
{
    internal abstract class SimpleTask 
        : FullTask<EmptyArguments, EmptyReport>
    {
        protected sealed override void TaskAction(EmptyArguments x, ref EmptyReport y, IStatusRegistrator z, CancellationToken w) => TaskAction(z, w);

        protected abstract void TaskAction(IStatusRegistrator x, CancellationToken y);
    }
}
