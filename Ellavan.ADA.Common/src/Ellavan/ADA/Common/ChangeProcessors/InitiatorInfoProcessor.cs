/*
 * Hands the change list to a shared initiator-update routine; the as cast passes null when the
 * list is not ADChanges.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class InitiatorInfoProcessor : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            ProcessChangesMethods.UpdateInitiatorInfo(changes as ADChanges);            
        }
    }
}
