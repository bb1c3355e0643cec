/*
 * Adds to the background task manager a read-only property that gives the result of the last
 * default data collection.
 */
using Ellavan.Spa.Common.Core.Tasks;

namespace Ellavan.O365.Spa.Core.Tasks
{
    public interface IHostBackgroundTaskManager<in TDefaultDataCollectionContext, out TDefaultDataCollectionResult> : IBackgroundTaskManager<TDefaultDataCollectionContext, TDefaultDataCollectionResult>
    {
        TDefaultDataCollectionResult LastDefaultDataCollectionResult { get; }
    }
}
