/*
 * Builds and owns one file-backed, keyed cache of AuditRecord objects, reachable through
 * GetAuditRecordCacheManager. The cache is kept in a fixed subdirectory of the directory passed
 * in. Cache files use separate name prefixes for normal and failed records, each ending in a date
 * format item, and the data set is versioned and encoded as UTF-8. Records are matched by Id, and
 * disposing this object disposes the cache.
 */
namespace Ellavan.O365.Spa.Core.Audit
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Ellavan.O365.Spa.Core.Logging;
    using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.Core.Logging;

    public sealed class CacheDataManager : ICacheDataManager, IDisposable
    {
        #region Constants

        // Version of Cache DataSet schema
        private static readonly Version _dataSetVersion = new Version(2, 0);

        /// <summary>
        /// UTF8Encoding(false) emits no byte order mark.
        /// </summary>
        private static readonly Encoding _dataSetEncoding = new UTF8Encoding(false);

        #endregion Constants

        #region Fields

        // Object that manages Audit Record cache files
        private readonly FileEventCacheManager<string, AuditRecord, string> _auditRecordCacheManager;

        // Prefix of a file that contains Audit Records
        private readonly string _auditRecordFilePrefix = string.Concat(FilePrefixes.Office365, GetPeriodFormatSpecifier());

        // Prefix of a file that contains Audit Records with errors
        private readonly string _auditRecordWithErrorFilePrefix = string.Concat(FilePrefixes.FailedOffice365, GetPeriodFormatSpecifier());

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The cache lives in Path.Combine(directory, GetSubdirectoryName()); a null directory
        /// makes Path.Combine throw ArgumentNullException.
        /// </summary>
        public CacheDataManager(string directory, bool loadCache)
        {
            var dataSetAccessorFactory = new DataSetAccessorFactory(_dataSetVersion, _dataSetEncoding);
            var auditRecordCacheDirectory = Path.Combine(directory, GetSubdirectoryName());

            _auditRecordCacheManager = new FileEventCacheManager<string, AuditRecord, string>(
                        auditRecordCacheDirectory,
                        this._auditRecordFilePrefix,
                        this._auditRecordWithErrorFilePrefix,
                        dataSetAccessorFactory,
                        new EventCacheFactory(),
                        new LogEventFactory(),
                        new MonitorResourceLock())
                        {
                            EventComparer = new AuditRecordIdComparer<AuditRecord>(),
                            CustomEventComparer = StringComparer.InvariantCulture
                        };
        }

        #endregion Constructors

        #region ICacheDataManager Members

        public IKeyedEventCacheManager<string, AuditRecord, string> GetAuditRecordCacheManager()
        {
            return this._auditRecordCacheManager;
        }

        #endregion ICacheDataManager Members

        #region Other members

        /// <summary>
        /// This is a composite format item: formatted with a DateTime it becomes eight digits, four
        /// for the year then two each for month and day.
        /// </summary>
        private static string GetPeriodFormatSpecifier()
        {
            return "{0:yyyyMMdd}";
        }

        private static string GetSubdirectoryName()
        {
            return "0365Events";
        }

        #endregion Other members

        #region IDisposable members

        /// <summary>
        /// After this the manager returned by GetAuditRecordCacheManager is disposed too, so
        /// callers must stop using it.
        /// </summary>
        public void Dispose()
        {
            this._auditRecordCacheManager.Dispose();
        }

        #endregion IDisposable members

        #region Private Nested Types

        // Compares Audit Records by their identifiers
        private sealed class AuditRecordIdComparer<T> : IEqualityComparer<T> where T : AuditRecord
        {
            /// <summary>
            /// Only Id counts, so two records with equal Id are the same event whatever else
            /// differs; a null x throws NullReferenceException.
            /// </summary>
            public bool Equals(T x, T y)
            {
                return x.Id == y.Id;
            }

            /// <summary>
            /// Hashes the same Id that Equals compares, so records that compare equal also share a
            /// hash code.
            /// </summary>
            public int GetHashCode(T obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        #endregion Private Nested Types
    }
}
