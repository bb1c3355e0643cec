/*
 * Gives the base factory a FullImportProcessor for each import task, built from the given path,
 * bulk data manager, snapshot reader and cancellation token.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.Snapshot.Reader;

internal sealed class ImportTaskFactory : ImportTaskFactoryBase
{
    protected override ImportTypes CreateImportTask(string path, BulkDataManager manager, ISnapshotReader reader,
        ICancellationToken cancellationToken, ITraceLogger logger)
    {
        return new FullImportProcessor(path, manager, reader, cancellationToken, Logger);
    }
}
