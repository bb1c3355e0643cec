/*
 * Exposes one shared IAddumper through the Singleton base, forwarding every interface call
 * unchanged, including its out values and return value, to the implementation handed to
 * Initialize. Code can then reach whichever dumper was configured, such as AdDumperSta, without
 * holding a reference to it.
 */
namespace Ellavan.ADA.Common
{
    public class AddumperCallerSingleton : Singleton<AddumperCallerSingleton>, IAddumper
    {
        /// <summary>
        /// Null until Initialize runs; every forwarding method dereferences it without a check, so
        /// calling one first throws NullReferenceException.
        /// </summary>
        IAddumper callee;

        // Singleton<T> creates its one instance through a non-public parameterless constructor.
        private AddumperCallerSingleton() { }

        /// <summary>
        /// Can be called again to swap the target; later calls go to the new implementation.
        /// </summary>
        public void Initialize(IAddumper addumper)
        {
            callee = addumper;
        }

        public void GetAuditStatus(string dcName, out bool adAuditingEnabled, out bool accountAuditingEnabled, out bool logonAuditingEnabled)
        {
            callee.GetAuditStatus(dcName, out adAuditingEnabled, out accountAuditingEnabled, out logonAuditingEnabled);
        }

        public void GetEventLogStatistics(string dcName, out int oldestRecordDate, out int oldestEventId, out int newestRecordDate, out int newestEventId, out bool eventLogFull)
        {
            callee.GetEventLogStatistics(dcName, out oldestRecordDate, out oldestEventId, out newestRecordDate, out newestEventId, out eventLogFull);
        }

        public int RollbackRemoveOperation2(string objectDn, string containerDn, string serverName)
        {
            return callee.RollbackRemoveOperation2(objectDn, containerDn, serverName);
        }

        public int RollbackRemoveOperationForSharedFolder2(string objectDn, string containerDn, string uncName, string serverName)
        {
            return callee.RollbackRemoveOperationForSharedFolder2(objectDn, containerDn, uncName, serverName);
        }

        public void SaveADDumpStartingFromDC(string domainDc, string domainDn, string domainCn, string omitPath, string filename, string errLog)
        {
            callee.SaveADDumpStartingFromDC(domainDc, domainDn, domainCn, omitPath, filename, errLog);
        }

        public void SaveADDump(string domainDn, string domainCn, string omitPath, string filename, string errLog)
        {
            callee.SaveADDump(domainDn, domainCn, omitPath, filename, errLog);
        }
    }
}
