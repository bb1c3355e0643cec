using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// Used in the approach to collecting events described in <see cref="IAuditLogEventConverter{T}"/>
    /// </summary>
    public interface IAuditLogEventFilter<T> where T : AuditLogEvent
    {
        /// <returns> Returns was the event filtered or not</returns>
        bool Filter(T auditLogEvent);
    }
}
