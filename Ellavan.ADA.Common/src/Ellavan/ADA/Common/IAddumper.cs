/*
 * Contract for domain controller work: audit status and event log statistics through out
 * parameters, rollback of removed objects or shared folders returning an int, and saving an AD
 * dump to a file, optionally starting from a given DC.
 */
namespace Ellavan.ADA.Common
{
    public interface IAddumper
    {
        void GetAuditStatus(string dcName, out bool adAuditingEnabled, out bool accountAuditingEnabled, out bool logonAuditingEnabled);

        void GetEventLogStatistics(string dcName, out int oldestRecordDate, out int oldestEventId, out int newestRecordDate, out int newestEventId, out bool eventLogFull);

        int RollbackRemoveOperation2(string objectD, string containerDn, string serverName);

        int RollbackRemoveOperationForSharedFolder2(string objectDn, string containerDn, string uncName, string serverName);

        void SaveADDumpStartingFromDC(string domainDc, string domainDn, string domainCn, string omitPath, string filename, string errLog);

        void SaveADDump(string domainDn, string domainCn, string omitPath, string filename, string errLog);
    }
}
