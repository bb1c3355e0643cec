/*
 * Builds view-event writers over a file path: a non-null path opens an AuditDataManager, which
 * creates the writer, and a null path throws.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaService
{
    class ViewEventWriterFactory : LazyFileDataSetWriterFactory<ViewEvent>
    {
        public ViewEventWriterFactory(Func<string> pathGetter)
            : base(pathGetter)
        {
        }

        protected override IFileDataSetWriter<ViewEvent> CreateDataSetCore(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            var auditDataManager = new AuditDataManager(path);
            // The writer is stamped with the local DateTime.Now at creation, not UTC.
            var dataSetCore = auditDataManager.CreateViewEventWriter(DateTime.Now);

            return dataSetCore;
        }
    }
}
