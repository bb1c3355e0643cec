/*
 * A report data item that is also file storage and returns its DataStorageItem entries in sorted
 * order.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    public interface IReportDataHolder<TKey, TItem, TPosition> : IReportDataItem<TKey, TItem, TPosition>, IFileStorage
    {
        IEnumerable<DataStorageItem<TKey, TItem, TPosition>> GetSortedItems();
    }
}
