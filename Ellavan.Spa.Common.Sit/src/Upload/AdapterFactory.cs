/*
 * Wraps this project's cancellation token, trace logger and bulk initiator in adapters that
 * implement the matching Ellavan.Common.SitLib interfaces; overload resolution picks the Create
 * that matches the argument's type. The names are fully qualified because the imported namespaces
 * define ITraceLogger and IBulkInitiator twice each.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.Upload
{
    internal static class AdapterFactory
    {
        public static Ellavan.Common.SitLib.Utils.ICancellationToken                            Create(System.Threading.CancellationToken           x) { return new CancellationTokenAdapter(          x ); }
        public static Ellavan.Common.SitLib.Utils.ITraceLogger        Create(Ellavan.Spa.Common.Sit.Deprecated.Common.ITraceLogger x) { return new        TraceLoggerAdapter(          x ); }
        public static Ellavan.Common.SitLib.Upload.IBulkInitiator     Create(Ellavan.Spa.Common.Sit.Database.Bulk.IBulkInitiator   x) { return new         BulkInitiatorAdaper(          x ); }
    }
}
