/*
 * Adapts ActiveDirectoryChangesDuplicateFilter to the processor interface. The as-cast passes null
 * for lists that are not IList<ADChangeElem>.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class DuplicateChangesFilter : IChangesProcessor
    {
        public void ProcessChanges(IList<IChange> changes)
        {
            new ActiveDirectoryChangesDuplicateFilter().FilterDuplicateChangesAndDetails(changes as IList<ADChangeElem>); 
        }
    }
}
