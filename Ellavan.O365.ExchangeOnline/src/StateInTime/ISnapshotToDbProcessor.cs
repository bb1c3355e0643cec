/*
 * Contract that turns one Exchange PowerShell snapshot item into a repository object and its
 * hierarchical data collection.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.StateInTimeUpload;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    internal interface ISnapshotToDbProcessor
    {
        IConfRepObject Create(PSExchangeObject snapshotItem);

        ICollection<HierarchicalData> CreateData(PSExchangeObject snapshotItem);
    }
}
