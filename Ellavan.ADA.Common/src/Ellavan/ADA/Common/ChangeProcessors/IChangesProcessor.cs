/*
 * Contract that processes a list of changes in one call.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public interface IChangesProcessor
    {
        void ProcessChanges(IList<IChange> changes);
    }
}
