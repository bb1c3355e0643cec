// Written after its sibling ViewEventWriterFactory (the file beside it), from its callers (ServiceHostProxy).
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Creates security event writers for a data file location on demand.
    /// </summary>
    class SecurityEventWriterFactory : LazyFileDataSetWriterFactory<SecurityEvent>
    {
        public SecurityEventWriterFactory(Func<string> pathGetter)
            : base(pathGetter)
        {
        }

        protected override IFileDataSetWriter<SecurityEvent> CreateDataSetCore(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var auditDataManager = new AuditDataManager(path);
            // The writer is stamped with the local time at creation, not UTC.
            var dataSetCore = auditDataManager.CreateSecurityEventWriter(DateTime.Now);

            return dataSetCore;
        }
    }
}
