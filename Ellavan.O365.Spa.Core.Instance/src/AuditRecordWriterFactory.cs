/*
 * Creates the audit-record file writer for a single endpoint when the lazy base factory asks for
 * one. A null endpoint id is rejected, and the writer is stamped with the current local time.
 */
using Ellavan.O365.Spa.Core.Reports;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using System;

internal sealed partial class AuditRecordWriterFactory : LazyFileDataSetWriterFactory<AuditRecord>
{
    protected override IFileDataSetWriter<AuditRecord> CreateDataSetCore(string endpointId)
    {
        return endpointId == null
            ? throw new ArgumentNullException(ResourceStrings.GetString(1823826932))
            : new ReportDataManager(endpointId).CreateAuditRecordWriter(DateTime.Now);
    }
}
