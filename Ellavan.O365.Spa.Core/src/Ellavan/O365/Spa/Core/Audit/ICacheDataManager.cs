/*
 * Hands out the cache manager that keys AuditRecord events by string.
 */
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common.Core;

namespace Ellavan.O365.Spa.Core.Audit
{
    public interface ICacheDataManager
    {
        IKeyedEventCacheManager<string, AuditRecord, string> GetAuditRecordCacheManager();
    }
}
