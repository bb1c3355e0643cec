/*
 * Applies a workstation query to a sequence of Subject entries and returns nothing to the caller.
 */
using System.DirectoryServices;
using Ellavan.ADA.AuditDataModel;
using System.Collections;
using System.Management;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
    public interface IWorkstationQueryPolicy
    {
        void QueryWorkstations(IEnumerable<Subject> subjects);
    }
}
