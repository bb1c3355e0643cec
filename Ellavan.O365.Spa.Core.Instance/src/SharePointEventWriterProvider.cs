/*
 * Holds the single SharePoint event file writer given at construction. Every GetFileWriter call
 * returns that same instance, and this class neither creates nor disposes it.
 */
using Ellavan.O365.Spa.Core.Instance.Tasks;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using System.Diagnostics.CodeAnalysis;

internal sealed class SharePointEventWriterProvider
{
    private readonly ISharePointEventFileWriter<AuditRecord, string> _writer;

    public SharePointEventWriterProvider(
        ISharePointEventFileWriter<AuditRecord, string> writer)
    {
        _writer = writer;
    }

    public ISharePointEventFileWriter<AuditRecord, string> GetFileWriter()
    {
        return _writer;
    }
}
