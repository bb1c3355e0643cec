// Lost enum of Ellavan.Cancellation, written from OracleAuditSettingsManager, which derives it from the
// server's audit parameters, and the visitors that carry it into their errors.
namespace Ellavan.Cancellation.Oracle
{
    internal enum AuditType
    {
        None,
        Db,
        DbExtended,
        Xml,
        XmlExtended,
        UnifiedEvents,
        UnifiedEventsDirectly,
    }
}
