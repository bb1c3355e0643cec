/*
 * Sets up a bulk snapshot import for one instance. The base class gets the reader, the
 * cancellation token and a SharedScopeImportStateSwitcher built from the same instance name, UTC
 * offset and type id, and the constructor then sets both object builders.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.Snapshot.Reader;

internal sealed class SnapshotBulkUploader : ImportTypes
{
	public SnapshotBulkUploader(string instanceName, BulkDataManager bulkDataManager, ISnapshotReader reader, int utcOffset, int humanObjectsTypeId, ICancellationToken cancellationToken, ITraceLogger traceLogger) : base(instanceName, bulkDataManager, new SharedScopeImportStateSwitcher(instanceName, utcOffset, humanObjectsTypeId, traceLogger), reader, cancellationToken, traceLogger)
	{
		this.ObjectBuilder = new ConfRepObjectBuilder2(instanceName, true, traceLogger);
		this.ObjectFactory = new ConfRepObjectBuilder(instanceName, true);
	}
}
