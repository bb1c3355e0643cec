// Written from their callers: small bases and exceptions of the SQL Server importer, lost from
// Ellavan.SQLA.Sit.
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.Snapshot.Reader;

/// <summary>Makes the importer for one snapshot (ImportTaskFactory).</summary>
internal abstract class ImportTaskFactoryBase
{
    protected ITraceLogger Logger { get; private set; }

    public ImportTypes Create(string path, BulkDataManager manager, ISnapshotReader reader, ICancellationToken cancellationToken, ITraceLogger logger)
    {
        Logger = logger;
        return CreateImportTask(path, manager, reader, cancellationToken, logger);
    }

    protected abstract ImportTypes CreateImportTask(string path, BulkDataManager manager, ISnapshotReader reader, ICancellationToken cancellationToken, ITraceLogger logger);
}

/// <summary>The base of the importer's error mapper (ImportErrorMapper).</summary>
internal abstract class ErrorMapperBase
{
}
