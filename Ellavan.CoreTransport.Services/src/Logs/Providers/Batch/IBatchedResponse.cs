/*
 * Describes one batch of items, plus a flag telling whether more items remain.
 */
namespace Ellavan.CoreTransport.Services.Logs.Providers.Batch
{
    using System.Collections.Generic;

    public interface IBatchedResponse<T>
    {
        ICollection<T> Data { get; set; }

        bool MoreData { get; set; }
    }
}
