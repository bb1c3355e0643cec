/*
 * Hands the change list to a shared who-from-details update; a list that is not ADChanges arrives
 * as null.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class WhoUpdator : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            ProcessChangesMethods.UpdateADChangesWhoFromDetails(changes as ADChanges);            
        }
    }
}
