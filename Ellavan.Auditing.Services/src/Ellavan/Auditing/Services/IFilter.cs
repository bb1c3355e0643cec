using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (FilterStub, UniqueFilter,
    /// FilterMapAbsenceWrap and the O365 filters, which all dispose). Filter(item) true means the
    /// item is rejected; Filter(items) returns the items that pass. 011 holds an older one-member
    /// IFilter under Ellavan.ADA.Common for the ADA parts.
    /// </summary>
    public interface IFilter<T> : IDisposable
    {
        bool Filter(T item);

        IEnumerable<T> Filter(IEnumerable<T> items);
    }
}
