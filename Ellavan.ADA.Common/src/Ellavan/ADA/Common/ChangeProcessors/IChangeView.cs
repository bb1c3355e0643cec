/*
 * Contract that maps one change to a sequence of changes.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public interface IChangeView
    {
        IEnumerable<IChange> ApplyView(IChange change);
    }
}
