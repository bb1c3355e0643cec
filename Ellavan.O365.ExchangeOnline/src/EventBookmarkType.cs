/*
 * Names the two event bookmark kinds: admin audit log and management activity log.
 */
namespace Ellavan.O365.ExchangeOnline
{
    public enum EventBookmarkType
    {
        AdminAuditLog,
        ManagementActivityLog
    }
}
