/*
 * Exposes AALResult._Event entries as an enumerable sequence for consumers.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IAdminAuditLoggingManager
    {
        IEnumerable<AALResult._Event> GetEntries();
    }
}
