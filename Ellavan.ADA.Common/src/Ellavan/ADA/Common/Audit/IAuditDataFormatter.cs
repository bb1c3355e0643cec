/*
 * Contract that turns domain controller audit data into service records describing conflicts of
 * the given group.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
    public interface IAuditDataFormatter
    {
        IList<ServiceRecord> FormatConflicts(IEnumerable<DomainControllerAuditData> data, ConflictGroups conflictType);
    }
}
