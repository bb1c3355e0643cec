/*
 * Supplies bookmark-based batches; CollectBatch returns the next one.
 */
namespace Ellavan.Auditing.Workflow
{
    using Common.Services.IO;

    public interface IAuditDataBatchProvider<T>
    {
        bool RetryBatch();

        IBookmarkBasedBatch<T> CollectBatch();
    }
}
