// Written from its caller (ImportTaskFactory): the importer of a full (non-incremental) import, lost
// from Ellavan.SQLA.Sit. Like SnapshotBulkUploader it is the importer with its state switcher; a full
// import uses the SitLib's FullImportStateSwitcher.
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.Snapshot.Reader;

internal sealed class FullImportProcessor : ImportTypes
{
    public FullImportProcessor(string instanceName, BulkDataManager bulkDataManager, ISnapshotReader reader, ICancellationToken cancellationToken, ITraceLogger traceLogger)
        : base(instanceName, bulkDataManager, new FullImportStateSwitcher(instanceName, traceLogger), reader, cancellationToken, traceLogger)
    {
        // The object builders as SnapshotBulkUploader sets them.
        this.ObjectBuilder = new ConfRepObjectBuilder2(instanceName, true, traceLogger);
        this.ObjectFactory = new ConfRepObjectBuilder(instanceName, true);
    }
}
